using System;
using System.IO;
using System.Xml.Schema;
using System.Data.SqlClient;

using LCD_545.Common;
using Wigos.Logger;
using WSI.Common;

namespace WPKTools
{
  /// <summary>
  /// Base packaging class: holds the paths and mode shared by the device-specific packers and saves
  /// the finished package to the database.
  /// </summary>
  public class WPKPack : WPKBase
  {
    /// <summary>
    /// WPK id of the game. Should be specified when package mode is Game.
    /// </summary>
    public int WPKGameID { get; set; }

    /// <summary>
    /// Directory to load from
    /// </summary>
    public string CompressInputDirectory { get; set; }

    /// <summary>
    /// Compression mode Client/Game
    /// </summary>
    public PackageMode CurrentPackageMode { get; set; }

    public DirectoryInfo RootInfo { get; set; }

    public WPKTool Tool { get; set; }

    /// <summary>
    /// Assigns WPKId on the base instance; GetWPKResourceModel and the database lookups depend on
    /// it.
    /// </summary>
    public WPKPack(WPKTool Tool, int WPKId)
    {
      this.Tool = Tool;
      this.WPKId = WPKId;
    }

    public bool SaveWPKtoDB()
    {
      WPKResourceModel model;
      return SaveWPKtoDB(TempWPKFile, out model);
    }

    public bool SaveWPKtoDB(out WPKResourceModel Model)
    {
      return SaveWPKtoDB(TempWPKFile, out Model);
    }

    public bool SaveWPKtoDB(string SourcePath)
    {
      WPKResourceModel model;
      return SaveWPKtoDB(SourcePath, out model);
    }

    /// <summary>
    /// Saves WPK 7zipped file into database passing the path where it is located and generating the model properties
    /// </summary>
    /// <param name="SourcePath">Path of where the .WPK file is located</param>
    /// <returns></returns>
    public bool SaveWPKtoDB(string SourcePath, out WPKResourceModel Model)
    {
      Model = null;
      // An invalid 7z file is rejected before any model is built or anything is written to the
      // database.
      if (!ZipTool.CheckFileWith7z(SourcePath))
      {
        return false;
      }

      Model = GetWPKResourceModel(SourcePath);
      // A package with an empty signature is never saved, and Model is still returned to the
      // caller.
      if (String.IsNullOrEmpty(Model.Signature))
      {
        return false;
      }

      return WPKResources.SaveWPK(Model);
    }

    /// <summary>
    /// Saves WPK item that is already compressed (.7z) then saves it into database.
    /// </summary>
    /// <param name="SourcePath"></param>
    /// <returns></returns>
    public bool GenerateAndSaveWPK(string SourcePath)
    {
      try
      {
        int _wpk_id;
        // The resource name must map to a known WPK id before anything is compressed.
        if (!Misc.GetWPKIdByResourceName(SourcePath, out _wpk_id))
        {
          return false;
        }

        ZipTool.CompressFileWith7z(SourcePath);

        return SaveWPKtoDB(SourcePath);
      }
      catch (Exception _ex)
      {
        // Any failure is logged and reported as false, so callers get no exception from this
        // method.
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Copies input files to temporal directory to prepare all and compress them using 7z.
    /// </summary>
    public void CopyFilesTMP()
    {
      // RootInfo is set first because CopyToTMP uses it to rebase each copied path onto the
      // temporary directory.
      RootInfo = new DirectoryInfo(CompressInputDirectory);
      CopyToTMP(CompressInputDirectory);
    }

    /// <summary>
    /// Copies input files to temporal directory, prepares all and compress them using 7z.
    /// </summary>
    /// <param name="Mode">mode for package Client/Game</param>
    public virtual void CompressAndSave(PackageMode Mode)
    {
    }

    /// <summary>
    /// Compress file using 7zip with the specified format and put it into database for Distribution between GUI
    /// </summary>
    /// <param name="Mode">Indicates finetune to specified mode Client/Game</param>
    public virtual void CompressFiles(PackageMode Mode)
    {
    }

    /// <summary>
    /// Updates by extracting LOCALFILES of the current WPK and puting them again to the temporal package files 
    /// </summary>
    public virtual void UpdateRootFiles()
    {
    }

    /// <summary>
    /// Converts all images and carousel images uploaded to os_files into compatible format
    /// </summary>
    public virtual void ConvertImagesToBin()
    {

    }

    /// <summary>
    /// Loads WPK Client config .xml and images for TO GUI
    /// </summary>
    /// <param name="SourcePath"> Path the COnfig.xml</param>
    /// <returns></returns>
    public virtual bool LoadConfiguration(string SourcePath)
    {
      return true;
    }

    /// <summary>
    /// Loads WPK GAME config .xml
    /// </summary>
    /// <param name="SourcePath"> Path to the config.xml</param>
    /// <returns></returns>
    public virtual bool LoadGameConfiguration(string SourcePath)
    {
      return true;
    }

    /// <summary>
    /// Get the WPKResourceModel of a 7Z.
    /// </summary>
    /// <param name="SourcePath">Path to the .7z</param>
    /// <returns></returns>
    public virtual WPKResourceModel GetWPKResourceModel(string SourcePath)
    {
      return new WPKResourceModel();
    }

    /// <summary>
    /// Copies one directory to the temporal
    /// </summary>
    /// <param name="path"></param>
    private void CopyToTMP(string path)
    {
      DirectoryInfo dir = new DirectoryInfo(path);
      // Replace rebases every occurrence of the root path, not only the leading one.
      string currentPath = dir.FullName.Replace(RootInfo.FullName, TempWPKDirectory);
      // The target directory is recreated, so earlier contents there do not survive the copy.
      Misc.CreateOrRecreateDirectory(currentPath);

      foreach (var item in dir.GetDirectories())
      {
        CopyToTMP(item.FullName);
      }

      foreach (var fileItem in dir.GetFiles())
      {
        string filePath = Path.Combine(currentPath, fileItem.Name);
        if (File.Exists(filePath))
        {
          File.Delete(filePath);
        }
        File.Copy(fileItem.FullName, filePath);
      }
    }
  }
}
