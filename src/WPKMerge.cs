/*
 * Merges one unpacked package folder into another. KERNEL replaces the target's top-level files
 * and folders with the source's. Before copying, it takes the target's Screen element and
 * carousels into the source's CONFIG.TML and USR.BIN, editing the source in place. It also keeps
 * the target's ANI14 and ANI15 images in THMT. CLIENT replaces the target's Project folder with
 * the source's. Failures are logged and reported as false.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using LCD_545.Common;
using Wigos.Logger;

namespace WPKTools
{
    public class WPKMerge : WPKBase
    {
        public enum MergeType
        {
            KERNEL, CLIENT
        }

        public WPKTool Tool { get; set; }

        public WPKMerge(WPKTool Tool, Int32 WPKId)
        {
            this.Tool = Tool;
            this.WPKId = WPKId;
        }

        public Boolean MergeWPK(String SourcePath, String TargetPath, MergeType Type)
        {
            try
            {
                // Unknown merge types fall through and return false.
                switch (Type)
                {
                    case MergeType.KERNEL:
                        return MergeWPK_Kernel(SourcePath, TargetPath);
                    case MergeType.CLIENT:
                        return MergeWPK_Client(SourcePath, TargetPath);
                    default:
                        break;
                }
            }
            catch (Exception Ex)
            {
                Log.Exception(Ex);
            }
            return false;
        }

        public Boolean IsClientImage(String FileName)
        {
            int nAnimation;
            // "ANI14" and "ANI014" both give 14 and return true. "ANI3" and "LOGO" return false.
            if (Int32.TryParse(FileName.Replace("ANI", String.Empty), out nAnimation))
            {
                return (nAnimation == 14 || nAnimation == 15);
            }
            return false;
        }

        private Boolean MergeWPK_Kernel(String SourcePath, String TargetPath)
        {
            try
            {
                DirectoryInfo DirSource = new DirectoryInfo(SourcePath);
                DirectoryInfo DirTarget = new DirectoryInfo(TargetPath);

                if (!Directory.Exists(DirTarget.FullName))
                {
                    Misc.CreateDirectory(DirTarget.FullName);
                }

                FileInfo[] FilesSource = DirSource.GetFiles();
                FileInfo[] FilesTarget = DirTarget.GetFiles();

                // The file lists are taken before CopyKernel changes anything.
                CopyKernel(FilesSource, FilesTarget, DirSource, DirTarget);

                return true;
            }
            catch (Exception Ex)
            {
                Log.Exception(Ex);
            }

            return false;
        }

        /// <summary>
        /// Non-Project folders are recreated from the source. Inside Project, THMT is merged file
        /// by file and every other subfolder is recreated. Project subfolders that exist only in
        /// the target are kept.
        /// </summary>
        private void CopyKernelFolders(DirectoryInfo DirSource, String TargetPath)
        {
            String Target;
            foreach (DirectoryInfo Directory in DirSource.GetDirectories())
            {
                if(Directory.Name.ToUpper() != "Project".ToUpper())
                {
                    Misc.CopyDirectories(Directory.FullName, TargetPath);
                }
                else
                {
                    foreach (DirectoryInfo SubDirectory in Directory.GetDirectories())
                    {
                        Target = Path.Combine(TargetPath, "Project");
                        Target = Path.Combine(Target, SubDirectory.Name);

                        if (SubDirectory.Name.ToUpper() == "THMT".ToUpper())
                        {
                            CopyKernelProjectPart(SubDirectory, Target);
                        }
                        else
                        {
                            Misc.CopyDirectories(SubDirectory.FullName, Path.Combine(TargetPath, "Project"));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies only the files directly in THMT and skips client images. Target files that the
        /// source lacks stay, so the target's ANI14 and ANI15 survive.
        /// </summary>
        private void CopyKernelProjectPart(DirectoryInfo Directory, String TargetPath)
        {
            Misc.CreateDirectory(TargetPath);
            foreach (FileInfo file in Directory.GetFiles())
            {
                if (!IsClientImage(Path.GetFileNameWithoutExtension(file.Name)))
                {
                    String Target = Path.Combine(TargetPath, file.Name);
                    Misc.DeleteFile(Target);
                    File.Copy(file.FullName, Target);
                }
            }
        }

        /// <summary>
        /// Removes every folder except Project, so non-Project folders found only in the target
        /// disappear before the copy.
        /// </summary>
        private void DeleteKernelFolders(DirectoryInfo DirTarget)
        {
            foreach (DirectoryInfo Directory in DirTarget.GetDirectories())
            {
                if (Directory.Name.ToUpper() != "Project".ToUpper())
                {
                    Misc.DeleteDirectory(Directory.FullName);
                }
            }
        }

        private Boolean MergeWPK_Client(String SourcePath, String TargetPath)
        {
            try
            {
                // Both paths point at Project, because only that folder is exchanged in a client
                // merge.
                String CarouselSource = Path.Combine(SourcePath, "Project");
                String CarouselTarget = Path.Combine(TargetPath, "Project");
                CopyClient(CarouselSource, CarouselTarget);
                return true;
            }
            catch (Exception Ex)
            {
                Log.Exception(Ex);
            }
            return false;
        }
        
        private void CopyKernel(FileInfo[] FilesSource, FileInfo[] FilesTarget, DirectoryInfo DirSource, DirectoryInfo DirTarget)
        {
            // Must run before the target's files are replaced, because it reads the target's
            // USR.BIN and CONFIG.TML. Its result is ignored.
            SaveClientConfiguration(DirSource, DirTarget);

            Misc.DeleteFiles(FilesTarget);

            foreach (var file in FilesSource)
            {
                // File.Copy without overwrite works because all top-level target files were
                // deleted above.
                File.Copy(file.FullName, Path.Combine(DirTarget.FullName, file.Name));
            }

            DeleteKernelFolders(DirTarget);
            CopyKernelFolders(DirSource, DirTarget.FullName);
        }

        private Boolean SaveClientConfiguration(DirectoryInfo DirSource, DirectoryInfo DirTarget)
        {
            // The non-short-circuit & runs both steps even if the first fails.
            return SaveCarouselClient(DirSource, DirTarget)
                   & SaveRotationClient(DirSource, DirTarget);
        }

        private Boolean SaveRotationClient(DirectoryInfo DirSource, DirectoryInfo DirTarget)
        {
            try
            {
                // Lazily matches from "<Screen" to the first "/>", ignoring case.
                string Des_Config_Rotation_Regular_Expression = "<Screen[\\s\\S]*?\\/>";

                String ConfigFileSource = Path.Combine(DirSource.FullName, "Project\\THMT\\CONFIG.TML");
                String ConfigFileTarget = Path.Combine(DirTarget.FullName, "Project\\THMT\\CONFIG.TML");

                if (!File.Exists(ConfigFileSource) || !File.Exists(ConfigFileTarget))
                {
                    Log.Warning(String.Format("There is no directory {0} or {1}", ConfigFileSource, ConfigFileTarget));
                    return false;
                }

                var Content = File.ReadAllText(ConfigFileSource);

                var Matches = Regex.Matches(File.ReadAllText(ConfigFileTarget), Des_Config_Rotation_Regular_Expression, RegexOptions.IgnoreCase);
                if (Matches.Count > 0)
                {
                    // Every Screen element in the source is replaced by the first one from the
                    // target, and the source file is rewritten.
                    Content = Regex.Replace(Content, Des_Config_Rotation_Regular_Expression, Matches[0].Value, RegexOptions.IgnoreCase);
                    File.WriteAllText(ConfigFileSource, Content);
                }

                return true;
            }
            catch (Exception Ex)
            {
                Log.Exception(Ex);
                return false;
            }
        }
        
        private Boolean SaveCarouselClient(DirectoryInfo DirSource, DirectoryInfo DirTarget)
        {
            try
            {
                WPKGetPageBinFile UserBinSource = new WPKGetPageBinFile(Path.Combine(DirSource.FullName, "Project\\THMT\\USR.BIN"));
                WPKGetPageBinFile UserBinTarget = new WPKGetPageBinFile(Path.Combine(DirTarget.FullName, "Project\\THMT\\USR.BIN"));

                Page PageSource = UserBinSource.GetPage("Carousel");
                Page PageTarget = UserBinTarget.GetPage("Carousel");

                if (PageSource != null && PageTarget != null)
                {
                    // Target carousels are appended after the source's own. The source USR.BIN
                    // then holds both before it is copied over the target.
                    foreach (Carousel Item in PageTarget.Carousels)
                    {
                        PageSource.Carousels.Add(Item);
                    }

                    return UserBinSource.SavePageInConfigurationFile();
                }
                return false;
            }
            catch (Exception Ex)
            {
                Log.Exception(Ex);
                return false;
            }
        }

        private void CopyClient(String SourcePath, String TargetPath)
        {
            // TargetPath is ...\Project. CopyDirectories recreates a folder named after the source
            // under its parent, which rebuilds Project there.
            Misc.DeleteDirectory(TargetPath);
            Misc.CopyDirectories(SourcePath, Path.GetDirectoryName(TargetPath));
        }

    }
}
