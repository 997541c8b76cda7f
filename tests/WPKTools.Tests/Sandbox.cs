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
    setup.ApplicationBase = Path.GetDirectoryName(typeof(Sandbox).Assembly.Location) + Path.DirectorySeparatorChar;
  }

  public static string Fresh(string name)
  {
    string dir = Path.Combine(Path.GetTempPath(), "wpktests", name);
    Misc.CreateOrRecreateDirectory(dir);
    Directory.SetCurrentDirectory(dir);
    return dir;
  }
}
