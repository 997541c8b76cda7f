using System;
using System.Diagnostics;
using System.IO;

namespace WPKTools
{
  public class ZipTool
  {
    /// <summary>
    /// Comprime carpeta utilizando 7zip
    /// </summary>
    /// <param name="FilePath">Archivo final</param>
    public static void CompressFileWith7z(String FilePath)
    {
      // For example, "out\PKG.wpk" becomes "out\PKG".
      String InputDirectory = Path.Combine(Path.GetDirectoryName(FilePath), Path.GetFileNameWithoutExtension(FilePath));
      CompressFileWith7z(FilePath, InputDirectory);
    }

    /// <summary>
    /// Comprime carpeta utilizando 7zip
    /// </summary>
    /// <param name="FilePath">Archivo final</param>
    /// <param name="InputDirectory">Carpeta origen</param>
    public static void CompressFileWith7z(String FilePath, String InputDirectory)
    {
      // Detener procesos
      foreach (Process process in Process.GetProcessesByName("7z"))
      {
        // Ends every running process named 7z, not only those started here.
        process.Kill();
      }
      
      // Borrar archivo
      Misc.DeleteFile(FilePath);

      using (Process process = new Process())
      {
        process.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + "7z.exe";
        process.StartInfo.CreateNoWindow = true;
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.RedirectStandardOutput = true;
        process.StartInfo.Arguments = ("a -t7z " + QuoteArgument(FilePath) + " " + QuoteArgument(InputDirectory) +
            " -sfx7z.sfx -m0=LZMA2:d16m:fb32 -md=32M -mmt=8 -ms=2g");

        process.Start();
        // Output is read to the end before waiting, so a full pipe cannot keep 7z from exiting.
        process.StandardOutput.ReadToEnd();
        process.WaitForExit();// Wait for process to exit
        process.Close();
        process.Dispose();
      }
    }

    /// <summary>
    /// Descomprime archivo utilizando 7zip
    /// </summary>
    /// <param name="FilePath">Archivo origen</param>
    /// <param name="outputDirectory">Carpeta destino</param>
    public static void ExtractFileWith7z(String FilePath, String outputDirectory)
    {
      // A missing archive is skipped silently; callers get no success or failure signal from this
      // method.
      if (!File.Exists(FilePath))
      {
        return;
      }

      using (Process process = new Process())
      {
        process.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + "7z.exe";
        process.StartInfo.CreateNoWindow = true;
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.RedirectStandardOutput = true;
        // "x" keeps the folder structure. The -o switch takes its path with no space after it.
        process.StartInfo.Arguments = ("x " + QuoteArgument(FilePath) + " -o" + QuoteArgument(outputDirectory));

        process.Start();
        process.StandardOutput.ReadToEnd();
        process.WaitForExit(); // Wait for process to exit
        process.Close();
        process.Dispose();
      }
    }

    /// <summary>
    /// Comprueba que el archivo sea correcto, utilizando 7zip
    /// </summary>
    /// <param name="FilePath">Archivo origen</param>
    public static Boolean CheckFileWith7z(String FilePath)
    {
      if (!File.Exists(FilePath))
      {
        return false;
      }

      using (Process process = new Process())
      {
        process.StartInfo.FileName = AppDomain.CurrentDomain.BaseDirectory + "7z.exe";
        process.StartInfo.CreateNoWindow = true;
        process.StartInfo.UseShellExecute = false;
        process.StartInfo.RedirectStandardOutput = true;
        process.StartInfo.Arguments = ("t " + QuoteArgument(FilePath));

        process.Start();

        // Get output
        String output;

        // Output is read to the end before waiting, so a full pipe cannot keep 7z from exiting.
        output = process.StandardOutput.ReadToEnd();

        process.WaitForExit(); // Wait for process to exit
        process.Close();
        process.Dispose();

        if (output.ToUpper().Contains("EVERYTHING IS OK"))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Encierra una ruta entre comillas, quitando las comillas que contenga
    /// </summary>
    /// <param name="Value">Ruta</param>
    private static String QuoteArgument(String Value)
    {
      // Quotes are removed because they would end the quoted argument early; for example, a"b
      // becomes "ab". Null becomes "".
      return "\"" + (Value ?? String.Empty).Replace("\"", String.Empty) + "\"";
    }
  }
}
