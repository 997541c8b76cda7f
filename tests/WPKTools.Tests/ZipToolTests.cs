/*
 * Covers the static helpers: the ZipTool 7z round trip and integrity check, the id, name and
 * version lookups in Misc and WPKTool, and the folder copy, delete and data-table helpers.
 * CompressFileWith7z takes only the archive path and packs the LCD_545 folder beside it, which
 * extraction then recreates under out.
 */
using System;
using System.IO;
using LCD_545.Common;
using WPKTools;
using Xunit;

public class ZipToolTests
{
  [Fact]
  public void CompressCheckAndExtractFolder()
  {
    string root = Sandbox.Fresh("ziptool");
    Directory.CreateDirectory(Path.Combine(root, "LCD_545", "Sub"));
    File.WriteAllText(Path.Combine(root, "LCD_545", "Sub", "a.txt"), "A");
    string wpk = Path.Combine(root, "LCD_545.wpk");

    ZipTool.CompressFileWith7z(wpk);
    Assert.True(ZipTool.CheckFileWith7z(wpk));
    ZipTool.ExtractFileWith7z(wpk, Path.Combine(root, "out"));

    Assert.Equal("A", File.ReadAllText(Path.Combine(root, "out", "LCD_545", "Sub", "a.txt")));
    // CheckFileWith7z returns false both for a missing file and for a file that is not a valid
    // archive.
    Assert.False(ZipTool.CheckFileWith7z(Path.Combine(root, "none.wpk")));
    File.WriteAllText(wpk, "damaged");
    Assert.False(ZipTool.CheckFileWith7z(wpk));
  }
}

public class NamesTests
{
  [Fact]
  public void IdsNamesAndVersions()
  {
    string root = Sandbox.Fresh("names");
    // The id is read from the file name ending in .wpk; an upper-case extension yields 0.
    Assert.Equal(12, Misc.GetWPKIdByResourceName(Path.Combine(root, "LCD_12.wpk")));
    Assert.Equal(0, Misc.GetWPKIdByResourceName("LCD_12.WPK"));
    WPKTool tool = new WPKTool(545);
    Assert.Equal("LCD_545.wpk", tool.PackageName);
    tool.TempDirectory = root;
    Assert.Equal(Path.Combine(root, "LCD_545"), tool.TempWPKDirectory);

    // NeededPacketAsResource is true only for 545 while INTOUCH43_ENABLED is set. The variable is
    // cleared again so later code sees it unset.
    Environment.SetEnvironmentVariable("INTOUCH43_ENABLED", "1");
    Assert.True(tool.NeededPacketAsResource(545));
    Assert.False(tool.NeededPacketAsResource(12));
    Environment.SetEnvironmentVariable("INTOUCH43_ENABLED", null);
    Assert.False(tool.NeededPacketAsResource(545));

    // A folder without a known DLL gives the empty string; each DLL copied in gives its own
    // version constant.
    Assert.Equal("", tool.GetVersionOfDll(root));
    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LCD_Interface.dll"), Path.Combine(root, "LCD_Interface.dll"));
    Assert.Equal(LCD.Common.LCDConstants.Display.ModelVersion.INTOUCH_545_VERSION, tool.GetVersionOfDll(tool.TempWPKDirectory));
    File.Copy(typeof(Configuration).Assembly.Location, Path.Combine(root, "LCD_545.Common.dll"));
    Assert.Equal(Constants.INTOUCH43_VERSION, tool.GetVersionOfDll(root));
  }
}

public class MiscTests
{
  [Fact]
  public void FoldersAndTables()
  {
    string root = Sandbox.Fresh("misc");
    Directory.CreateDirectory(Path.Combine(root, "a", "b"));
    File.WriteAllText(Path.Combine(root, "a", "b", "f.txt"), "F");
    // CopyDirectories copies the source folder itself into the target, so the file lands under
    // t/a/b.
    Misc.CopyDirectories(Path.Combine(root, "a"), Path.Combine(root, "t"));
    Assert.Equal("F", File.ReadAllText(Path.Combine(root, "t", "a", "b", "f.txt")));
    Misc.DeleteDirectory(Path.Combine(root, "t"));
    Assert.False(Directory.Exists(Path.Combine(root, "t")));

    // ToDataTable turns each ItemValues pair into a row with name and value columns.
    System.Data.DataTable table = WPKBase.ToDataTable(new System.Collections.Generic.List<ItemValues> { new ItemValues("CAR_01_01", "5000") });
    Assert.Equal("name", table.Columns[0].ColumnName);
    Assert.Equal("5000", table.Rows[0]["value"]);
  }
}
