// Stand-in for the host system's configuration flag (WSI.CommonA), resource texts
// (WELVOLIA.Common) and logger (Wigos.Logger). Only the members that WPKTools calls.
using System;
using System.Collections.Generic;

namespace WSI.CommonA
{
  public static class Misc
  {
    /// <summary>
    /// True only when the environment variable INTOUCH43_ENABLED is 1.
    /// </summary>
    public static Boolean IsInTouch43Enabled()
    {
      return Environment.GetEnvironmentVariable("INTOUCH43_ENABLED") == "1";
    }
  }
}

namespace WELVOLIA.Common
{
  public static class Resource
  {
    private static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
    {
      { "STR_INTOUCH_DOWNLOADING_PACKAGE", "Downloading package..." },
      { "STR_INTOUCH_FAIL_DOWNLOAD", "The package could not be downloaded." },
      { "STR_INTOUCH_EXPORT_FILES", "Exporting files..." },
      { "STR_INTOUCH_FAIL_EXTRACT", "The package could not be extracted." },
      { "STR_INTOUCH_PROCESS_COMPLETE", "Process complete." },
    };

    /// <summary>
    /// The text of a resource name; an unknown name gives itself back.
    /// </summary>
    public static string String(string name)
    {
      string text;
      return Texts.TryGetValue(name, out text) ? text : name;
    }
  }
}

namespace Wigos.Logger
{
  public static class Log
  {
    public static void Error(String message)
    {
      Console.Error.WriteLine("ERROR: " + message);
    }

    public static void Warning(String message)
    {
      Console.Error.WriteLine("WARNING: " + message);
    }

    public static void Exception(Exception ex)
    {
      Console.Error.WriteLine("EXCEPTION: " + ex);
    }
  }
}
