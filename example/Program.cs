// Example: builds and stores a client package from a package folder, then downloads the stored
// package and unpacks it into an output folder, printing the status texts and the files written.
// Usage: mono WPKExample.exe <package folder, such as example/LCD_545> <output folder>
using System;
using System.IO;
using WPKTools;

class Program
{
  static void Main(string[] args)
  {
    string input = Path.GetFullPath(args[0]);
    string output = Path.GetFullPath(args[1]);
    WPKTool tool = new WPKTool(545);
    EventHandler print = (sender, e) => Console.WriteLine(((EventArgs<String>)e).value);
    tool.Unpack.UpdateStatus += print;
    tool.Unpack.ProcessComplete += print;

    if (!tool.Pack.LoadConfiguration(input))
    {
      Console.WriteLine("No Project/THMT/USR.BIN in " + input);
      return;
    }
    tool.Pack.CompressAndSave(WPKBase.PackageMode.Client);
    tool.Unpack.ExtractFileFromDB_DLL(output);

    foreach (String file in Directory.GetFiles(output, "*", SearchOption.AllDirectories))
    {
      Console.WriteLine(file);
    }
  }
}
