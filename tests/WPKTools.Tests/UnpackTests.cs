/*
 * Checks extraction from the store and from a local .wpk, the status and completion messages
 * raised along the way, and the export of listed images as bitmaps. Texts subscribes to both
 * events and records each message tagged with its kind, so a method can compare the exact sequence
 * against the strings from GetResource.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WPKTools;
using Xunit;

public class UnpackTests
{
  static List<string> Texts(WPKUnpack unpack)
  {
    List<string> texts = new List<string>();
    // Both events are cast to EventArgs<String>, and the comparisons expect the value to be the
    // resource text.
    unpack.UpdateStatus += (s, e) => texts.Add("status " + ((EventArgs<String>)e).value);
    unpack.ProcessComplete += (s, e) => texts.Add("complete " + ((EventArgs<String>)e).value);
    return texts;
  }

  [Fact]
  public void DownloadUnpacksAndExports()
  {
    string root = Sandbox.Fresh("download");
    WPKTool tool = new WPKTool(545);
    List<string> texts = Texts(tool.Unpack);
    // With nothing stored, extraction returns false and its last event is completion carrying the
    // fail-extract text.
    Assert.False(tool.Unpack.ExtractFileFromDB_DLL(Path.Combine(root, "none")));
    Assert.Equal("complete " + tool.GetResource("STR_INTOUCH_FAIL_EXTRACT"), texts[texts.Count - 1]);

    Assert.True(tool.Pack.SaveWPKtoDB(Sandbox.Wpk(Sandbox.Package(root, "pkg", 2))));
    texts.Clear();
    Assert.True(tool.Unpack.ExtractFileFromDB_DLL(Path.Combine(root, "out")));
    // A successful run raises downloading, then export, then completion, in that order.
    Assert.Equal(new[] { "status " + tool.GetResource("STR_INTOUCH_DOWNLOADING_PACKAGE"), "status " + tool.GetResource("STR_INTOUCH_EXPORT_FILES"), "complete " + tool.GetResource("STR_INTOUCH_PROCESS_COMPLETE") }, texts);
    string dir = Path.Combine(root, "out", "LCD_545");
    Assert.True(File.Exists(Path.Combine(dir, "Images", "AZUL_ROSCA.bmp")) && File.Exists(Path.Combine(dir, "Images", "VERDE_BOX.bmp")));
    Assert.True(File.Exists(Path.Combine(dir, "Carousel", "CAR_01_02.bmp")));
  }

  [Fact]
  public void LocalPackageUnpacks()
  {
    string root = Sandbox.Fresh("local");
    string wpk = Sandbox.Wpk(Sandbox.Package(Path.Combine(root, "in"), "pkg", 1));
    WPKUnpack unpack = new WPKTool(545).Unpack;
    List<string> texts = Texts(unpack);
    unpack.ExtractFileFromLocal(wpk, Path.Combine(root, "out"));
    Assert.Equal("pkg", File.ReadAllText(Path.Combine(root, "out", "LCD_545", "Kernel.txt")));

    // A missing local file still ends with a completion event carrying the failure text, and the
    // earlier extracted folder is left in place.
    unpack.ExtractFileFromLocal(Path.Combine(root, "missing.wpk"), Path.Combine(root, "out"));
    Assert.Equal("complete " + unpack.GetResource("STR_INTOUCH_FAIL_EXTRACT"), texts[texts.Count - 1]);
    Assert.True(Directory.Exists(Path.Combine(root, "out", "LCD_545")));
    // The GUI variant reports the same missing file as false.
    Assert.False(unpack.ExtractFileFromLocal_GUI(Path.Combine(root, "missing.wpk"), Path.Combine(root, "out")));
  }

  [Fact]
  public void ListedImagesExportAsBmp()
  {
    string root = Sandbox.Fresh("bmp");
    WPKUnpack unpack = new WPKTool(545).Unpack;
    unpack.ExtractFileFromLocal(Sandbox.Wpk(Sandbox.Package(Path.Combine(root, "in"), "pkg", 2)), root);
    // Only the listed names are converted: Images holds AZUL_ROSCA.bmp alone, while the Carousel
    // entry exports every carousel frame.
    unpack.ConvertImagesToBmp(new[] { "AZUL_ROSCA", "Carousel" });

    Assert.Equal(new[] { "AZUL_ROSCA.bmp" }, Array.ConvertAll(new DirectoryInfo(unpack.ImagesDir).GetFiles(), f => f.Name));
    Assert.True(File.Exists(Path.Combine(unpack.CarouselDir, "CAR_01_01.bmp")) && File.Exists(Path.Combine(unpack.CarouselDir, "CAR_01_02.bmp")));
  }
}
