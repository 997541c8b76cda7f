/*
 * Builds and stores the WPK 545 package: a loaded configuration, its images and its carousel
 * bitmaps are copied into a temporary tree, turned into numbered ANI files in the THMT folder,
 * zipped with 7z and saved as a resource model in the database. LoadConfiguration, or
 * LoadGameConfiguration for game packages, sets CompressInputDirectory, which the later steps
 * read, and for clients rebuilds the carousel page (Id "0") from the CAR_ image files.
 * CompressAndSave then runs ConvertImagesToBin, CompressFiles and SaveWPKtoDB in that order. The
 * editing helpers change Config's page list and the matching image files in the same call.
 */
using System;
using System.Collections.Generic;
using System.IO;

using LCD_545.Common;
using System.Drawing;
using Wigos.Logger;
using WSI.Common;

namespace WPKTools
{
  public class WPKPack_545 : WPKPack
  {
    public WPKPack_545(WPKTool Tool, int WPKId) : base(Tool, WPKId)
    {
    }

    /// <summary>
    /// Loads WPK Client config .xml and images for TO GUI
    /// </summary>
    /// <param name="SourcePath"> Path the COnfig.xml</param>
    /// <returns></returns>
    public override bool LoadConfiguration(string SourcePath)
    {
      CompressInputDirectory = SourcePath;

      // On success the carousel page is rebuilt from the files on disk, so Config reflects the
      // CAR_ images actually present in the input directory.
      if (UsrBinToConfiguration(CompressInputDirectory))
      {
        CreateCarousel();
        return true;
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Loads WPK GAME config .xml
    /// </summary>
    /// <param name="SourcePath"> Path to the config.xml</param>
    /// <returns></returns>
    public override bool LoadGameConfiguration(string SourcePath)
    {

      CompressInputDirectory = SourcePath;

      // Success is judged only by a non-null result; the returned object itself is not kept.
      if (UsrBinGameToConfiguration(CompressInputDirectory) != null)
      {

        return true;
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Converts .xml config file to .bin and saves it in the specified directory
    /// </summary>
    /// <returns> Returns true if success else false </returns>
    public bool SaveConfiguration()
    {

      // Writes back to the input directory, unlike CompressFiles, which writes into the temporary
      // package directory.
      return ConfigurationToUsrBin(CompressInputDirectory);
    }


    /// <summary>
    /// Copies input files to temporal directory, prepares all and compress them using 7z.
    /// </summary>
    /// <param name="Mode">mode for package Client/Game</param>
    public override void CompressAndSave(PackageMode Mode)
    {
      CurrentPackageMode = Mode;

      // Client packages need a loaded Config, because the images, carousels and usr bin output all
      // come from it; game packages only copy files, so they skip the check.
      if (Config.IsLoaded() || Mode == PackageMode.Game)
      {

        TempDirectory = null;

        if (Mode == PackageMode.Game)
        {
          // Game packages are copied as they are, with no ANI conversion.
          CopyFilesTMP();
        }
        else
        {
          // For clients this also does the copy to the temporary tree, and adds the ANI conversion
          // on top of it.
          ConvertImagesToBin();
        }

        CompressFiles(Mode);

        // Builds the model with the GetWPKResourceModel override and stores it; the bool result is
        // not used here.
        SaveWPKtoDB(TempWPKFile);
      }
    }


    /// <summary>
    /// Converts all images and carousel images uploaded to os_files into compatible format
    /// </summary>
    public override void ConvertImagesToBin()
    {
      // The order matters: the copy must exist before cleaning, and cleaning must come before the
      // two conversions, or CleanCarouselANIFiles would remove the ANI3xx files that
      // CarouselToTHMTFolder has just written.
      CopyFilesTMP();
      CleanClientANIFiles();
      ImagesToTHMTFolder();
      CarouselToTHMTFolder();
    }


    /// <summary>
    /// Compress file using 7zip with the specified format and put it into database for Distribution between GUI
    /// </summary>
    /// <param name="Mode">Indicates finetune to specified mode Client/Game</param>
    public override void CompressFiles(PackageMode Mode)
    {
      //Update config and os_files .BIN if is Client WPK
      if (Mode == PackageMode.Client)
      {
        UpdateRootFiles();
      }

      // Clear unneeded files and compress to WPK
      Misc.DeleteDirectory(ImagesDir);
      Misc.DeleteDirectory(CarouselDir);
      // Game packages keep whatever configuration files were copied; client packages get the
      // in-memory Config written into the temporary tree just before zipping.
      if (Mode != PackageMode.Game)
      {
        ConfigurationToUsrBin(TempWPKDirectory);
      }
      ZipTool.CompressFileWith7z(TempWPKFile, TempWPKDirectory);

      try
      {
        // Removing the tree is best effort: a failure only logs a warning, and the already written
        // .7z file is kept.
        Directory.Delete(TempWPKDirectory, true);
      }
      catch
      {
        Log.Warning("Can't delete WPK temp directory.");
      }
    }

    /// <summary>
    /// Updates by extracting LOCALFILES of the current WPK and puting them again to the temporal package files 
    /// </summary>
    public override void UpdateRootFiles()
    {
      if (WPKResources.ExistsWPK(545))
      {
        // Runs only when a 545 package is already stored in the database.
        Tool.Unpack.ExtractAndUpdate();
      }
    }

    /// <summary>
    /// Get the WPKResourceModel of a 7Z.
    /// </summary>
    /// <param name="SourcePath">Path to the .7z</param>
    /// <returns></returns>
    public override WPKResourceModel GetWPKResourceModel(string SourcePath)
    {
      MemoryStream mem_stream;
      Byte[] bytes;

      bytes = File.ReadAllBytes(SourcePath);
      // The whole archive is held in memory as a writable stream whose buffer can be read back,
      // and that stream is handed to the model.
      mem_stream = new MemoryStream(bytes, 0, bytes.Length, true, true);

      string versionOfDll = "";
      string env_directory = Path.Combine(Path.GetDirectoryName(SourcePath), "LCD_545");
      if(!Directory.Exists(env_directory))
      {
        // The LCD_545 folder next to the archive is needed by GetVersionOfDll; if it is missing it
        // is first extracted there. For example, C:\tmp\pack.7z uses C:\tmp\LCD_545.
        Tool.Unpack.ExtractFileFromLocal(Path.GetDirectoryName(SourcePath));
      }
      Int64 client_wpk_id;
      string local_WPK_signature;
      WPKResources.ReadWPKResourceIdAndSignature(WPKId, out client_wpk_id, out local_WPK_signature);
      // Game packages take their version from PackageName without its extension; client packages
      // read it from the extracted folder.
      versionOfDll =  (CurrentPackageMode == PackageMode.Game) ? Path.GetFileNameWithoutExtension(PackageName) : GetVersionOfDll(env_directory);
      if (WPKId == 5000)
      {
        // For this id the version is made from the current tick count, so every call gives a
        // different value.
        versionOfDll = string.Format("ExternalApp{0}", DateTime.Now.Ticks);
      }

      // Fallback chain: an empty stored signature becomes the version, and an empty
      // FolderSignature becomes that signature. The signature must not be empty, because
      // SaveWPKtoDB refuses an empty one.
      if (String.IsNullOrEmpty(local_WPK_signature))
      {
        local_WPK_signature = versionOfDll;
      }
      if (string.IsNullOrEmpty(FolderSignature))
      {
        FolderSignature = local_WPK_signature;
      }

      // For games the id is WPKGameID and the client id is forced to 0. From C:\tmp\pack.7z the
      // name is "pack" and the extension is ".7z".
      return new WPKResourceModel(CurrentPackageMode == PackageMode.Game ? WPKGameID : WPKId, Path.GetFileNameWithoutExtension(SourcePath), CurrentPackageMode == PackageMode.Game ? 0 : client_wpk_id, Path.GetExtension(SourcePath), FolderSignature, versionOfDll, mem_stream);

    }

    /// <summary>
    /// Copies one directory to the temporal
    /// </summary>
    /// <param name="path"></param>
    private void CopyToTMP(string path)
    {
      DirectoryInfo dir = new DirectoryInfo(path);
      // Maps the source path into the temp tree by replacing the root prefix, so that RootInfo
      // must already be set. For example, root C:\in\sub becomes TempWPKDirectory\sub.
      string currentPath = dir.FullName.Replace(RootInfo.FullName, TempWPKDirectory);
      Misc.CreateOrRecreateDirectory(currentPath);

      foreach (var item in dir.GetDirectories())
      {
        // Subdirectories are copied first, and the files of this level are copied after them; any
        // existing target is deleted before copying.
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

    /// <summary>
    /// Copy images to temporal and change to ANI format for the device
    /// </summary>
    private void ImagesToTHMTFolder()
    {
      string imageDir = ImagesDir;
      if (Directory.Exists(imageDir))
      {
        DirectoryInfo dir = new DirectoryInfo(imageDir);

        foreach (FileInfo file in dir.GetFiles("*.*"))
        {
          // only images matching the enum reference.
          string _without_extension = Path.GetFileNameWithoutExtension(file.Name);
          // The name check is case-sensitive; the later Parse ignores case, but it only ever sees
          // names that already matched exactly.
          if (Array.IndexOf(Enum.GetNames(typeof(ANIReference)), _without_extension) >= 0)
          {
            int image_id = (int)Enum.Parse(typeof(ANIReference), _without_extension, true);
            // The enum value is padded to three digits and the extension is kept; a value of 7 on
            // logo.png, for example, gives ANI007.png before ConvertToBin.
            string new_filename = "ANI" + image_id.ToString().PadLeft(3, '0') + file.Extension;

            string new_file_path = Path.Combine(THMTDirInTemp, new_filename);
            if (File.Exists(new_file_path))
            {
              File.Delete(new_file_path);
            }

            File.Copy(file.FullName, new_file_path);
            ImageBuilder.ConvertToBin(new_file_path);
          }
        }
      }
    }

    private void CarouselToTHMTFolder()
    {
      // Each tuple pairs an ANI number (Item1) with a carousel file base name (Item2); a null list
      // means there is nothing to convert.
      List<Tuple> filenames = GetCarouselsFilenamesFromXML();

      if (filenames == null)
      {
        return;
      }

      foreach (var item in filenames)
      {
        // Only the first file matching the base name with any extension is used; names with no
        // match are skipped.
        FileInfo[] finfo = new DirectoryInfo(GetCarouselDir(CompressInputDirectory)).GetFiles(item.Item2 + ".*");

        if (finfo.Length > 0)
        {
          string new_file_name = Path.Combine(THMTDirInTemp, "ANI" + item.Item1 + finfo[0].Extension);

          File.Copy(finfo[0].FullName, new_file_name);
          ImageBuilder.ConvertToBin(new_file_name);
        }
      }
    }

    public void AddCarousel(Carousel c)
    {
      // Needs the page with Id "0" that CreateCarousel adds; without that page, fp is null and Add
      // throws.
      Page fp = Config.GroupPages.Pages.Find(page => page.Id == "0");

      fp.Carousels.Add(c);
    }

    /// <summary>
    /// Page "9" must exist, because Find's result is used directly. Its ANI files are deleted
    /// before the page itself is removed.
    /// </summary>
    public void RemoveGame(string path)
    {

      List<Page> Pages = Config.GroupPages.Pages;
      // Deletes anis used in game.
      foreach (Animation animation in Config.GroupPages.Pages.Find(page => page.Id == "9").Animations)
      {
        string aniToDelete = animation.TopWayVaribleAnimation;
        // The animation number is padded to three digits, so "12" deletes ANI012.bin.
        string filenameToDelete = Path.Combine(GetTHMTInFolder(path), "ANI" + aniToDelete.PadLeft(3, '0') + ".bin");

        if (File.Exists(filenameToDelete))
        {
          File.Delete(filenameToDelete);
        }
      }

      Pages.RemoveAll(page => page.Id == "9");
    }

    public void AddGame(Page game, string from_path, string to_path)
    {
      Config.GroupPages.Pages.Add(game);

      foreach (FileInfo actual_file in new DirectoryInfo(from_path).GetFiles("ANI*.bin"))
      {
        string new_file_folder = GetTHMTInFolder(to_path);
        string ori_filename = actual_file.FullName;
        // Each file keeps its name and moves from from_path to the THMT folder under to_path,
        // replacing any existing copy.
        string des_filename = actual_file.FullName.Replace(from_path, new_file_folder);
        if (File.Exists(des_filename))
        {
          File.Delete(des_filename);
        }
        File.Copy(ori_filename, des_filename);
      }
    }

    /// <summary>
    /// Creates the carousel folder if it is missing, so an empty folder passes. It fails on the
    /// first bitmap wider than 480 or taller than 272; a file GDI+ cannot open makes the Bitmap
    /// constructor throw.
    /// </summary>
    public bool checkImagesSizes()
    {
      string carousel_dir = GetCarouselDir(CompressInputDirectory);
      if (!Directory.Exists(carousel_dir))
      {
        Directory.CreateDirectory(carousel_dir);
      }

      DirectoryInfo dir = new DirectoryInfo(carousel_dir);
      foreach (FileInfo file in dir.GetFiles("*.*"))
      {
        using (Bitmap b = new Bitmap(file.FullName))
        {
          if (b.Width > 480 || b.Height > 272)
          {
            return false;
          }
        }

      }
      return true;

    }

    public void RemoveCarousel(Carousel c)
    {
      List<Carousel> carousels = GetCarousels();
      int position = carousels.IndexOf(c);
      string carousel_dir = GetCarouselDir(CompressInputDirectory);
      // Carousel files are numbered by list position plus one, padded to two digits: position 1
      // deletes CAR_02*.*.
      string str_to_find = "CAR_" + (position + 1).ToString().PadLeft(2, '0') + "*.*";
      foreach (string file in Directory.GetFiles(carousel_dir, str_to_find))
      {
        File.Delete(file);
      }

      //Get Filenames
      List<Tuple> old_filenames = GetCarouselsFilenamesFromXML();

      //Delete key
      carousels.Remove(c);

      //MOve filenames to new Carousel............ 
      foreach (Tuple new_item in GetCarouselsFilenamesFromXML())
      {
        Tuple old_item = old_filenames.Find(item => item.Item1 == new_item.Item1);
        string old_path = Path.Combine(carousel_dir, old_item.Item2 + ".bmp");
        string new_path = Path.Combine(carousel_dir, new_item.Item2 + ".bmp");

        if (old_path != new_path)
        {
          // Renames only .bmp files, shifting the later carousels' images to their new numbers.
          File.Move(old_path, new_path);
        }
      }
    }


    private void CreateCarousel()
    {
      // A deep copy keeps the old carousel settings and animation timings while page "0" is
      // replaced.
      List<Carousel> carousels_copy = Misc.Clone<List<Carousel>>(GetCarousels());
      List<Carousel>.Enumerator iterator_carousel = carousels_copy.GetEnumerator();

      string carousel_dir = GetCarouselDir(CompressInputDirectory);
      if (Directory.Exists(carousel_dir))
      {
        List<Page> pages = Config.GroupPages.Pages;
        pages.RemoveAll(page => page.Id == "0");

        DirectoryInfo dir = new DirectoryInfo(carousel_dir);
        FileInfo[] images = dir.GetFiles("CAR*.*");
        // Ordinal sorting keeps images grouped by carousel number and ordered by image number,
        // which the grouping loop below depends on.
        Array.Sort(images, (a, b) => String.CompareOrdinal(a.Name, b.Name));

        Page CarPage = new Page() { Id = "0", Type = "2" };
        pages.Add(CarPage);

        Carousel crs = new Carousel();

        List<Animation> List_animations = new List<Animation>();
        int TopWayVaribleAnimation = 0;

        string old_index = "";
        foreach (FileInfo item in images)
        {
          string[] parts = item.Name.Split('_');
          // Names must have the form CAR_NN_MM.ext; CAR_02_03.bmp gives carousel "02" and image
          // "03". Fewer parts throw.
          var names = new { prefix = parts[0], carousel_number = parts[1], image_number = Path.GetFileNameWithoutExtension(parts[2]) };
          Animation new_animation = new Animation()
          {
            Id = Guid.NewGuid().ToString(),
            TopWayVaribleAnimation = Convert.ToString(300 + TopWayVaribleAnimation),
          };

          //Gets carousel from previous config if exists
          if (old_index != names.carousel_number)
          {
            // Old carousels are matched by sequence, not by number: the third distinct carousel
            // number reuses the third old carousel. Past the end, Current is null and a new
            // carousel is made.
            iterator_carousel.MoveNext();
            Carousel oldLoadedCar = iterator_carousel.Current;

            if (oldLoadedCar != null)
            {
              crs = oldLoadedCar;
              List_animations = Misc.Clone<List<Animation>>(crs.Animations);
              crs.Animations = new List<Animation>();
            }
            else
            {
              List_animations = new List<Animation>();
              crs = new Carousel();
            }
            crs.CarouselAuto = 1;
            CarPage.Carousels.Add(crs);
          }

          // Image numbers start at 1, so image "03" takes its timing from old animation index 2
          // when it exists; otherwise the defaults are used.
          int index_animation = int.Parse(names.image_number) - 1;

          if (List_animations.Count > index_animation)
          {
            new_animation.Time = List_animations[index_animation].Time;
            new_animation.TopWayVaribleEnabled = List_animations[index_animation].TopWayVaribleEnabled;
            new_animation.Order = int.Parse(names.image_number);
            new_animation.GotoPage = List_animations[index_animation].GotoPage;
          }
          else
          {
            new_animation.Time = 5000; //Default value
            new_animation.TopWayVaribleEnabled = Convert.ToString(0);
            new_animation.Order = int.Parse(names.image_number);
            new_animation.GotoPage = 0;
          }

          crs.Animations.Add(new_animation);
          old_index = names.carousel_number;
          TopWayVaribleAnimation++;
        }

      }
      else
      {
        // Without a carousel folder, the unpacker works one level above the input directory and
        // fills the carousel folder from the THMT files, provided it loads the configuration.
        Tool.Unpack.TempDirectory = CompressInputDirectory + "\\..";
        if (Tool.Unpack.UsrBinToConfiguration(CompressInputDirectory))
        {
          Tool.Unpack.THMTFilesToCarouselFolder();

        }

      }
    }

    /// <summary>
    /// Remove ANI files that are not used in images
    /// </summary>
    private void CleanClientANIFiles()
    {
      CleanImagesANIFiles();
      CleanCarouselANIFiles();
    }

    /// <summary>
    /// Remove ANI files that are not used in images
    /// </summary>
    private void CleanImagesANIFiles()
    {
      foreach (ANIReference item in Enum.GetValues(typeof(ANIReference)))
      {
        if (item == ANIReference.AZUL_ROSCA || item == ANIReference.VERDE_BOX || item.ToString().Contains("PlaySafe"))
        {
          // Writes "ANI0" before the raw value; for a two-digit value such as 45 this gives
          // ANI045.bin.
          string relative_name = String.Format("ANI0{0}.bin", (int)item);
          string full_name = Path.Combine(THMTDirInTemp, relative_name);
          if (File.Exists(full_name))
          {
            File.Delete(full_name);
          }
        }
      }
    }

    /// <summary>
    /// Remove ANI files that are not used in carousels
    /// </summary>
    private void CleanCarouselANIFiles()
    {
      DirectoryInfo dir = new DirectoryInfo(THMTDirInTemp);
      // Removes the whole 300-range that CreateCarousel assigns, so stale carousel frames are not
      // packaged.
      FileInfo[] images = dir.GetFiles("ANI3*.bin");
      foreach (FileInfo item in images)
      {
        File.Delete(item.FullName);
      }
    }
  }
}
