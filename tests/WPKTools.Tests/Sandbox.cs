using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using LCD_545.Common;
using WPKTools;

/// <summary>
/// Test folders and sample packages. The library works in the current directory, so each test
/// gets a fresh one.
/// </summary>
static class Sandbox
{
  static Sandbox()
  {
    // The test host under Mono gives the domain's base folder without the trailing separator that
    // .NET Framework gives; ZipTool appends "7z.exe" to it.
    AppDomainSetup setup = (AppDomainSetup)typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AppDomain.CurrentDomain);
    setup.ApplicationBase = setup.ApplicationBase.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
  }

  public static string Fresh(string name)
  {
    string dir = Path.Combine(Path.GetTempPath(), "wpktests", name);
    Misc.CreateOrRecreateDirectory(dir);
    Directory.SetCurrentDirectory(dir);
    return dir;
  }

  /// <summary>
  /// parent/LCD_545: a kernel file, LCD_545.Common.dll, Project/Other/o.txt and Project/THMT with
  /// USR.BIN (signature line, then a "Carousel" page 0 holding a carousel of the given number of
  /// images per entry, numbered from 300), CONFIG.TML and the ANI014, ANI015 and carousel device
  /// images. The text marks the kernel file, o.txt, the signature and the Screen rotation.
  /// </summary>
  public static string Package(string parent, string text, params int[] carousels)
  {
    string dir = Path.Combine(parent, "LCD_545");
    string thmt = Path.Combine(dir, "Project", "THMT");
    Directory.CreateDirectory(thmt);
    Directory.CreateDirectory(Path.Combine(dir, "Project", "Other"));
    File.WriteAllText(Path.Combine(dir, "Kernel.txt"), text);
    File.WriteAllText(Path.Combine(dir, "Project", "Other", "o.txt"), text);
    File.Copy(typeof(Configuration).Assembly.Location, Path.Combine(dir, "LCD_545.Common.dll"));
    File.WriteAllText(Path.Combine(thmt, "CONFIG.TML"), "<Config><Screen Rotation=\"" + text + "\"/></Config>");
    Image(Path.Combine(thmt, "ANI014.bmp"), 20, text.Length);
    Image(Path.Combine(thmt, "ANI015.bmp"), 20, 1);

    Configuration config = new Configuration { GroupPages = new GroupPages() };
    config.GroupPages.PageMaps.Add(new PageMap { Name = "Carousel", Id = 0 });
    Page page = new Page { Id = "0", Type = "2" };
    config.GroupPages.Pages.Add(page);
    int ani = 300;
    foreach (int images in carousels)
    {
      Carousel carousel = new Carousel { Enabled = "False" };
      for (int i = 1; i <= images; i++, ani++)
      {
        carousel.Animations.Add(new Animation { TopWayVaribleAnimation = ani.ToString(), Time = ani * 10, Order = i });
        Image(Path.Combine(thmt, "ANI" + ani + ".bmp"), 30, i);
      }
      page.Carousels.Add(carousel);
    }
    File.WriteAllText(Path.Combine(thmt, "USR.BIN"), text + Environment.NewLine + config.ConfigurationToXML());
    return dir;
  }

  /// <summary>
  /// A width by 10 image, converted to a device .bin unless its name ends in .bmp and bin is false.
  /// </summary>
  public static void Image(string path, int width, int shade, bool bin = true)
  {
    using (Bitmap image = new Bitmap(width, 10))
    {
      image.SetPixel(0, 0, Color.FromArgb(8 * shade, 0, 0));
      image.Save(path);
    }
    if (bin)
    {
      ImageBuilder.ConvertToBin(path);
    }
  }

  /// <summary>
  /// The package folder compressed beside it as LCD_545.wpk.
  /// </summary>
  public static string Wpk(string dir)
  {
    string wpk = dir + ".wpk";
    ZipTool.CompressFileWith7z(wpk);
    return wpk;
  }
}
