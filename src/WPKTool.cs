/*
 * Groups a merger, a packer and an unpacker for one package id. These helpers store a package file
 * in the database, either saving it directly when none is stored yet or merging it with the stored
 * package. The merge path extracts both packages into temp folders next to the file, merges them,
 * and builds and saves a new package.
 */
#region "Usings"

using System;
using System.IO;

using WSI.Common;

using Log = Wigos.Logger.Log;

#endregion

namespace WPKTools
{

    public class WPKTool : WPKBase
    {
        #region "Properties"

        public WPKMerge Merge { get; set; }

        public WPKPack_545 Pack { get; set; }

        public WPKUnpack Unpack { get; set; }

        #endregion

        #region "Constructors"

        /// <summary>
        /// Each helper receives this tool and the same id.
        /// </summary>
        public WPKTool(int WPKId)
        {
            this.WPKId = WPKId;
            this.Merge = new WPKMerge(this, WPKId);
            this.Pack = new WPKPack_545(this, WPKId);
            this.Unpack = new WPKUnpack(this, WPKId);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// True only for id 545 when Misc.IsInTouch43Enabled also returns true. The argument is
        /// tested here, not the tool's own WPKId.
        /// </summary>
        public Boolean NeededPacketAsResource(int WPKId)
        {
            return WPKId == 545 && WSI.CommonA.Misc.IsInTouch43Enabled();
        }

        /// <summary>
        /// With no stored package for this id, the file is saved as it is. Otherwise it goes
        /// through UpdateWPK with the KERNEL merge type.
        /// </summary>
        public Boolean PersistWPK_TSV(String WPKPacketPath)
        {
            if (!WPKResources.ExistsWPK(WPKId))
            {
                return this.Pack.SaveWPKtoDB(WPKPacketPath);
            }

            return this.UpdateWPK(WPKPacketPath, WPKMerge.MergeType.KERNEL);
        }

        /// <summary>
        /// Returns false after logging when any step fails or throws. The temp folders are removed
        /// only on success; after a failure they are cleared at the start of the next call.
        /// </summary>
        public Boolean UpdateWPK(String WPKPacketPath, WPKMerge.MergeType MergeType)
        {
            try
            {
                String _wpk_db_path = String.Empty;
                String _wpk_tsv_path = String.Empty;
                String _wpk_folder = Path.GetDirectoryName(WPKPacketPath);
                String _wpk_file_name = Path.GetFileName(WPKPacketPath);

                // CREATE TEMP FOLDERS...
                _wpk_tsv_path = Path.Combine(_wpk_folder, "WPK_TSV");
                _wpk_db_path = Path.Combine(_wpk_folder, "WPK_DB");

                // Removes leftovers from an earlier call before extracting. For example, for
                // D:\pkg\game.wpk the folders are D:\pkg\WPK_TSV and D:\pkg\WPK_DB.
                Misc.DeleteDirectory(_wpk_tsv_path);
                Misc.DeleteDirectory(_wpk_db_path);

                // READ DB WPK TO MERGE...
                if (!Unpack.ExtractFileFromDB_GUI(_wpk_db_path))
                {
                    Log.Error("UpdateWPK.ExtractFileFromDB_GUI(): Error on extract file form Database.");

                    return false;
                }

                // READ TSV WPK TO MERGE...
                if (!Unpack.ExtractFileFromLocal_GUI(WPKPacketPath, _wpk_tsv_path))
                {
                    Log.Error("UpdateWPK.ExtractFileFromLocal_GUI(): Error on extract file form TSV.");

                    return false;
                }

                // MERGE KERNEL DATA WITH THE TSV DATA
                String _kernel_db_dir_path;
                String _kernel_tsv_dir_path;

                // Each extraction is expected to produce a folder named after the file without its
                // extension, for example D:\pkg\WPK_DB\game.
                _kernel_db_dir_path = Path.Combine(_wpk_db_path, Path.GetFileNameWithoutExtension(_wpk_file_name));
                _kernel_tsv_dir_path = Path.Combine(_wpk_tsv_path, Path.GetFileNameWithoutExtension(_wpk_file_name));

                // After the merge, the new package is generated from the file name under WPK_DB,
                // for example D:\pkg\WPK_DB\game.wpk, and then saved.
                if (!Merge.MergeWPK(_kernel_tsv_dir_path, _kernel_db_dir_path, MergeType))
                {
                    Log.Error("UpdateWPK.MergeWPK(): Error on merge WPK Kernel.");

                    return false;
                }

                // GENERATE NEW WPK DB PACKAGE...
                if (!Pack.GenerateAndSaveWPK(Path.Combine(_wpk_db_path, _wpk_file_name)))
                {
                    Log.Error("UpdateWPK.GenerateAndSaveWPK(): Error on save WPK.");

                    return false;
                }

                Misc.DeleteDirectory(_wpk_tsv_path);
                Misc.DeleteDirectory(_wpk_db_path);

                return true;
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return false;
        } // UpdateWPK

        #endregion

    } // WPKTool

} // WPKTools
