using System;
using System.Collections.Generic;
using System.IO;
using WSI.Common;
using Wigos.Logger;

namespace WPKTools
{
  /// <summary>
  /// Unpacks the package identified by WPKId and reports progress through UpdateStatus and
  /// ProcessComplete, passing resource text.
  /// </summary>
  public class WPKUnpack : WPKBase
  {
    WPKTool m_tool;

    public bool ConvertBINFilesToImages { get; set; }

    /// <summary>
    /// Holds the result of UsrBinToConfiguration so that ConvertImagesToBmp(elements) loads it only
    /// once per download. After a failed load it stays false, so the next call tries again.
    /// </summary>
    public bool m_bin_loaded { get; set; }

    public event EventHandler ProcessComplete;
    public event EventHandler UpdateStatus;

    /// <summary>
    /// WPK Constructor
    /// </summary>
    /// <param name="Tool">WPK Tool</param>
    /// <param name="WPKId">ID Del WPK a descargar</param>
    public WPKUnpack(WPKTool Tool, Int32 WPKId)
    {
      m_tool = Tool;
      this.WPKId = WPKId;
    }

    /// <summary>
    /// Obtiene archivo del WPK a partir de la base de datos (DLL VERSION)
    /// </summary>
    /// <param name="TargetPath">Carpeta destino</param>
    /// <returns>Success</returns>
    public Boolean ExtractFileFromDB_DLL(String TargetPath)
    {
      // The flag stays on the instance, so later local extracts also convert the .bin images to
      // BMP.
      ConvertBINFilesToImages = true;
      return ExtractFileFromDBInternal(TargetPath);
    }

    /// <summary>
    /// Obtiene archivo del WPK a partir de la base de datos (GUI VERSION)
    /// </summary>
    /// <param name="TargetPath">Carpeta destino</param>
    /// <returns>Success</returns>
    public Boolean ExtractFileFromDB_GUI(String TargetPath)
    {
      ConvertBINFilesToImages = false;
      return ExtractFileFromDBInternal(TargetPath);
    }

    /// <summary>
    /// Obtiene archivo del WPK desde una carpeta local
    /// </summary>
    /// <param name="SourcePath">Archivo origen</param>
    /// <param name="TargetPath">Carpeta destino</param>
    public Boolean ExtractFileFromLocal_GUI(String SourcePath, String TargetPath)
    {
      // This method raises no events and does no conversion. It returns false on an exception
      // or a missing SourcePath.
      try
      {
        this.TempDirectory = TargetPath;
        Misc.DeleteDirectory(TempWPKDirectory);
        // Descomprimir archivo
        ZipTool.ExtractFileWith7z(SourcePath, TargetPath);

        return File.Exists(SourcePath);
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Obtiene archivo del WPK con los nombres de salida preestablecidos
    /// </summary>
    /// <param name="SourcePath">Carpeta origen</param>
    public void ExtractFileFromLocal(String SourcePath)
    {
      // The archive is expected at SourcePath\PackageName and is unpacked into that same folder.
      ExtractFileFromLocal(System.IO.Path.Combine(SourcePath, this.PackageName), SourcePath);
    }

    /// <summary>
    /// Obtiene archivo del WPK desde una carpeta local
    /// </summary>
    /// <param name="SourcePath">Archivo origen</param>
    /// <param name="TargetPath">Carpeta destino</param>
    public void ExtractFileFromLocal(String SourcePath, String TargetPath)
    {
      OnEvent(UpdateStatus, GetResource("STR_INTOUCH_EXPORT_FILES"));

      if (!System.IO.File.Exists(SourcePath))
      {
        // A missing archive is reported through ProcessComplete, so listeners get both outcomes
        // from the same event.
        OnEvent(ProcessComplete, GetResource("STR_INTOUCH_FAIL_EXTRACT"));

        return;
      }

      this.TempDirectory = TargetPath;
      // Clears what a previous unpack left in TempWPKDirectory before 7z writes into TargetPath.
      Misc.DeleteDirectory(TempWPKDirectory);
      // Descomprimir archivo
      ZipTool.ExtractFileWith7z(SourcePath, TargetPath);

      // Conversion must come after extraction because it reads the unpacked files.
      if (this.ConvertBINFilesToImages)
      {
        ConvertImagesToBmp();
      }

      OnEvent(ProcessComplete, GetResource("STR_INTOUCH_PROCESS_COMPLETE"));
    }

    /// <summary>
    /// Convierte imágenes en formato .bin a formato BMP.
    /// </summary>
    public void ConvertImagesToBmp()
    {
      if (UsrBinToConfiguration(this.TempWPKDirectory))
      {
        // An empty list exports every known image, and carousels are always exported.
        THMTFilesToImagesFolder(new List<string>());
        THMTFilesToCarouselFolder();
      }
    }

    /// <summary>
    /// Convierte imágenes en formato .bin a formato BMP.
    /// </summary>
    public void ConvertImagesToBmp(String[] elements)
    {
      List<string> images = new List<string>();
      // A null elements throws here. Listing "Carousel" also exports the carousels.
      images.AddRange(elements);
      if (m_bin_loaded == false)
      {
        m_bin_loaded = UsrBinToConfiguration(this.TempWPKDirectory);
      }

      if (m_bin_loaded)
      {
        THMTFilesToImagesFolder(images);
        if (images.IndexOf("Carousel") >= 0)
        {
          THMTFilesToCarouselFolder();
        }
      }
    }
                
    /// <summary>
    /// Obtiene el archivo WPK de la base de datos y lo guarda en la carpeta destino
    /// </summary>
    /// <param name="TargetPath">Carpeta destino</param>
    /// <returns>Success</returns>
    public Boolean GetWPKFromDB(String TargetPath)
    {
      // If there is no package with WPKId, this counts as success and nothing is written.
      if (!WPKResources.ExistsWPK(this.WPKId))
      {
        return true;
      }

      if (!GetWPKFromDBInternal(TargetPath))
      {
        return false;
      }

      return true;
    }

    #region Protected Methods

    /// <summary>
    /// Obtiene archivo del WPK de la base de datos
    /// </summary>
    /// <param name="TargetPath">Carpeta destino</param>
    /// <returns>Success</returns>
    private Boolean ExtractFileFromDBInternal(String TargetPath)
    {
      Misc.CreateDirectory(TargetPath);

      // Both are cleared so a failed load cannot leave values from an earlier package. A
      // successful load sets them again.
      this.PackageName = String.Empty;
      this.TempDirectory = String.Empty;

      try
      {
        OnEvent(UpdateStatus, GetResource("STR_INTOUCH_DOWNLOADING_PACKAGE"));
        if (!GetWPKFromDB(TargetPath))
        {
          OnEvent(ProcessComplete, GetResource("STR_INTOUCH_FAIL_DOWNLOAD"));

          return false;
        }
        // Uses the PackageName set by the load to find the archive inside TargetPath; with no
        // package stored, there is no archive and this fails.
        ExtractFileFromLocal(TargetPath);


        return File.Exists(TempWPKFile);
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Obtiene imagenes del paquete, suponinendo que el paquete está ya extraído en la carpeta THMT temporal
    /// </summary>
    public void THMTFilesToCarouselFolder()
    {                      
      // Item1 is the ANI number and Item2 the carousel name. For example, ("7", "Intro") copies
      // ANI007.bin to CarouselDir\Intro.bin.
      foreach (Tuple c in GetCarouselsFilenamesFromXML())
      {
        Misc.CreateDirectory(CarouselDir);
        String origen = "ANI" + c.Item1.PadLeft(3, '0');
        String origenPath = System.IO.Path.Combine(THMTDirInTemp, origen + ".bin");
        String destinoPath = System.IO.Path.Combine(CarouselDir, c.Item2 + ".bin");
        // File.Copy without overwrite throws when the target exists, so the old copy is deleted
        // first. If the source is missing, the old copy is simply removed.
        if (System.IO.File.Exists(destinoPath)) System.IO.File.Delete(destinoPath);
        if(System.IO.File.Exists(origenPath))
        {
          System.IO.File.Copy(origenPath, destinoPath);
          LCD_545.Common.ImageBuilder.CreateBMPFile(destinoPath);
        }
        
      }
    } // THMTFilesToCarouselFolder

    /// <summary>
    /// Obtiene imagenes del paquete, suponinendo que el paquete está ya extraído en la carpeta THMT temporal
    /// </summary>
    private void THMTFilesToImagesFolder(List<string> elements)
    {

      String path;

      path = THMTDirInTemp;
      if (!System.IO.Directory.Exists(path))
      {
        // Directorio no existe
        return;
      }

      System.IO.DirectoryInfo directory;

      directory = new System.IO.DirectoryInfo(path);
      foreach (System.IO.FileInfo fileInfo in directory.GetFiles("ANI*.bin"))
      {
        Int32 indexImage;
        
        // Any name containing "ANI3" is left out, such as ANI3.bin or ANI305.bin. ANI030.bin is
        // kept.
        if (fileInfo.Name.Contains("ANI3"))
        {

          continue;
        }
        // "ANI007" parses to 7. Names like "ANIx" do not parse.
        if (!Int32.TryParse(Path.GetFileNameWithoutExtension(fileInfo.Name).Replace("ANI", ""), out indexImage))
        {
          // No es un número
          continue;
        }
        // Obtener nombre de imagen
        String imageName;

        // GetName returns null for a number that is not defined in ANIReference.
        imageName = Enum.GetName(typeof(LCD_545.Common.ANIReference), indexImage);
        if (String.IsNullOrEmpty(imageName))
        {
          // La imagen no está en el Enum, saltamos
          continue;
        }
        // An empty list means every image is exported.
        if (elements.IndexOf(imageName) < 0  && elements.Count > 0)
        {
          //Solo exportamos los ficheros indicados
          continue;
        }

        // Crear carpeta si no existe.
        String destinationDir;

        destinationDir = ImagesDir;
        Misc.CreateDirectory(destinationDir);

        // Generar destino de imagen
        String destinationImage;

        // For example, ANI012.bin becomes ImagesDir\<enum name of 12>.bin.
        destinationImage = Path.Combine(destinationDir, imageName + fileInfo.Extension);
        if (File.Exists(destinationImage))
        {
          File.Delete(destinationImage);
        }
        File.Copy(fileInfo.FullName, destinationImage);
        LCD_545.Common.ImageBuilder.CreateBMPFile(destinationImage);
      }
    } // THMTFilesToImagesFolder

    /// <summary>
    /// Obtiene el archivo WPK de la base de datos y lo guarda en la carpeta destino
    /// </summary>
    /// <param name="TargetPath">Carpeta destino</param>
    /// <returns>Success</returns>
    public Boolean GetWPKFromDBInternal(String TargetPath)
    {
      WPKResourceModel _model;
      return GetWPKFromDBInternal(TargetPath, out _model);
    }

    /// <summary>
    /// Obtiene el archivo WPK de la base de datos y lo guarda en la carpeta destino
    /// </summary>
    /// <param name="TargetPath">Carpeta destino</param>
    /// <returns>Success</returns>
    public Boolean GetWPKFromDBInternal(String TargetPath, out WPKResourceModel Model)
    {
      return GetWPKFromDBInternalByID(TargetPath, this.WPKId, out Model);
    }

    public Boolean GetWPKFromDBInternalByID(String TargetPath, int id, out WPKResourceModel Model)
    {
      // Model is null whenever the load fails or throws.
      Model = null;
      try
      {
        if (!WPKResources.LoadWPK(id, out Model, false))
        {
          return false;
        }

        // These are assigned before TempWPKFile is read.
        this.PackageName = Model.FileName;
        this.TempDirectory = TargetPath;
        // Copiar archivo binario
        Misc.DeleteFile(TempWPKFile);
        File.WriteAllBytes(TempWPKFile, Model.Data);

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Extrae el contenido del fichero a actualizar, copiando el contenido en el paquete que contiene la información del touch.
    /// </summary>
    internal void ExtractAndUpdate()
    {
      try
      {
        // GetWPKFromDBInternal replaces TempDirectory with UpdateFolder; the previous value is put
        // back afterwards.
        String temp = TempDirectory;
        Misc.CreateOrRecreateDirectory(UpdateFolder);
        

        if (GetWPKFromDBInternal(UpdateFolder) && !String.IsNullOrEmpty(m_tool.Unpack.PackageName))
        {
          
          String packageZip = Path.Combine(UpdateFolder, m_tool.Unpack.PackageName);
          ZipTool.ExtractFileWith7z(packageZip, UpdateFolder);
          // Only top-level files are replaced; subfolders are neither deleted nor copied.
          foreach (FileInfo f in new DirectoryInfo(m_tool.Pack.TempWPKDirectory).GetFiles())
          {
            File.Delete(f.FullName);
          }

          // The package unpacks into a folder named after the archive without its extension, for
          // example UpdateFolder\PKG for PKG.exe.
          foreach (System.IO.FileInfo f in new DirectoryInfo(Path.Combine(UpdateFolder, Path.GetFileNameWithoutExtension(packageZip))).GetFiles())
          {
            File.Copy(f.FullName, Path.Combine(m_tool.Pack.TempWPKDirectory, f.Name));
          }
        }
        TempDirectory = temp;
        Misc.DeleteDirectory(UpdateFolder);
         

      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }
     
    }

    #endregion
  }
}
