/*
 * Runs the 545 package tool's persist, kernel-update and client-update paths on packages built in
 * a fresh sandbox folder, then reads the stored result back to check what survived each merge.
 * Stored extracts whatever package is currently stored and returns its LCD_545 subfolder.
 * Carousels counts the carousel entries in that folder's USR.BIN. Most checks therefore follow one
 * chain: store or update, extract, then inspect files. Steps within a method depend on their
 * order, because each later step reads the package the earlier one left stored.
 */
using System.IO;
using LCD_545.Common;
using WPKTools;
using WSI.Common;
using Xunit;

public class MergeTests
{
  /// <summary>
  /// Asserts that extraction succeeded before returning the path, so a failed download fails here
  /// rather than at a later read of a missing file.
  /// </summary>
  static string Stored(string dir)
  {
    Assert.True(new WPKTool(545).Unpack.ExtractFileFromDB_GUI(dir));
    return Path.Combine(dir, "LCD_545");
  }

  /// <summary>
  /// GetPage returns null for an absent page, as PageReadAndRewritten shows, so a package without a
  /// Carousel page throws here instead of counting zero.
  /// </summary>
  static int Carousels(string package)
  {
    return new WPKGetPageBinFile(Path.Combine(package, "Project", "THMT", "USR.BIN")).GetPage("Carousel").Carousels.Count;
  }

  [Fact]
  public void PersistStoresThenMerges()
  {
    string root = Sandbox.Fresh("persist");
    // After a persist, the stored model carries the fixed file name and the INTOUCH43_VERSION
    // constant as its signature, whatever signature text the package was built with.
    Assert.True(new WPKTool(545).PersistWPK_TSV(Sandbox.Wpk(Sandbox.Package(Path.Combine(root, "a"), "old", 1))));
    WPKResourceModel model;
    Assert.True(WPKResources.LoadWPK(545, out model, false));
    Assert.Equal("LCD_545.wpk", model.FileName);
    Assert.Equal(Constants.INTOUCH43_VERSION, model.Signature);

    // After the second persist, the stored copy reports package b's Kernel.txt text and its two
    // carousels, so b's content wins where both packages define it.
    Assert.True(new WPKTool(545).PersistWPK_TSV(Sandbox.Wpk(Sandbox.Package(Path.Combine(root, "b"), "new", 2))));
    string stored = Stored(Path.Combine(root, "stored"));
    Assert.Equal("new", File.ReadAllText(Path.Combine(stored, "Kernel.txt")));
    Assert.Equal(2, Carousels(stored));
  }

  [Fact]
  public void UpdateKernelThenClient()
  {
    string root = Sandbox.Fresh("update");
    string old = Sandbox.Package(Path.Combine(root, "a"), "old", 1);
    Assert.True(new WPKTool(545).Pack.SaveWPKtoDB(Sandbox.Wpk(old)));
    string kernel = Sandbox.Wpk(Sandbox.Package(Path.Combine(root, "b"), "new", 2, 1));
    // An update from a .wpk path that does not exist returns false.
    Assert.False(new WPKTool(545).UpdateWPK(Path.Combine(root, "none.wpk"), WPKMerge.MergeType.KERNEL));

    // The KERNEL update from b yields three carousels where the stored package had one. USR.BIN
    // starts with b's text, but CONFIG.TML keeps the old rotation value.
    Assert.True(new WPKTool(545).UpdateWPK(kernel, WPKMerge.MergeType.KERNEL));
    string stored = Stored(Path.Combine(root, "kernel"));
    string thmt = Path.Combine(stored, "Project", "THMT");
    Assert.Equal("new", File.ReadAllText(Path.Combine(stored, "Kernel.txt")));
    Assert.Equal(3, Carousels(stored));
    Assert.StartsWith("new", File.ReadAllText(Path.Combine(thmt, "USR.BIN")));
    Assert.Contains("Rotation=\"old\"", File.ReadAllText(Path.Combine(thmt, "CONFIG.TML")));
    // ANI014 counts as a client image (see IsClientImage below), so a kernel merge keeps the
    // stored file byte for byte instead of taking b's.
    Assert.Equal(File.ReadAllBytes(Path.Combine(old, "Project", "THMT", "ANI014.bin")), File.ReadAllBytes(Path.Combine(thmt, "ANI014.bin")));
    Assert.True(File.Exists(Path.Combine(thmt, "ANI302.bin")));
    Assert.Equal("new", File.ReadAllText(Path.Combine(stored, "Project", "Other", "o.txt")));
    // Merging Project/Other must copy its contents into place, not nest a second Other folder
    // inside it.
    Assert.False(Directory.Exists(Path.Combine(stored, "Project", "Other", "Other")));
    // No WPK_DB or WPK_TSV working folder may be left beside the source package after the update.
    Assert.False(Directory.Exists(Path.Combine(root, "b", "WPK_DB")) || Directory.Exists(Path.Combine(root, "b", "WPK_TSV")));

    // The CLIENT update takes USR.BIN verbatim from the client package, while Kernel.txt still
    // reads new from the kernel step.
    string client = Sandbox.Package(Path.Combine(root, "c"), "client", 1, 1, 1, 1);
    Assert.True(new WPKTool(545).UpdateWPK(Sandbox.Wpk(client), WPKMerge.MergeType.CLIENT));
    stored = Stored(Path.Combine(root, "client"));
    Assert.Equal(File.ReadAllText(Path.Combine(client, "Project", "THMT", "USR.BIN")), File.ReadAllText(Path.Combine(stored, "Project", "THMT", "USR.BIN")));
    Assert.Equal("new", File.ReadAllText(Path.Combine(stored, "Kernel.txt")));
  }

  [Fact]
  public void MergeKeepsClientImages()
  {
    WPKMerge merge = new WPKTool(545).Merge;
    Assert.True(merge.IsClientImage("ANI014") && merge.IsClientImage("ANI015"));
    Assert.False(merge.IsClientImage("ANI016") || merge.IsClientImage("CONFIG"));
    string root = Sandbox.Fresh("nomerge");
    // MergeWPK returns false when the source folder is missing.
    Assert.False(merge.MergeWPK(Path.Combine(root, "missing"), "target", WPKMerge.MergeType.KERNEL));

    // Into a new folder, then from a package whose USR.BIN has no carousel page: the rotation stays.
    string source = Sandbox.Package(Path.Combine(root, "s"), "new", 1);
    // A target folder that does not exist yet is created and receives the source's ANI files.
    Assert.True(merge.MergeWPK(source, Path.Combine(root, "new"), WPKMerge.MergeType.KERNEL));
    Assert.True(File.Exists(Path.Combine(root, "new", "Project", "THMT", "ANI300.bin")));
    string target = Sandbox.Package(Path.Combine(root, "t"), "old", 1);
    File.WriteAllText(Path.Combine(source, "Project", "THMT", "USR.BIN"), "<Configuration />");
    Assert.True(merge.MergeWPK(source, target, WPKMerge.MergeType.KERNEL));
    Assert.Contains("Rotation=\"old\"", File.ReadAllText(Path.Combine(target, "Project", "THMT", "CONFIG.TML")));
  }

  [Fact]
  public void PageReadAndRewritten()
  {
    string usrBin = Path.Combine(Sandbox.Package(Sandbox.Fresh("page"), "sig", 1), "Project", "THMT", "USR.BIN");
    WPKGetPageBinFile file = new WPKGetPageBinFile(usrBin);
    file.GetPage("Carousel").Carousels.Add(new Carousel());
    // Saving writes the signature read at load time, a newline, then the XML, as the next check
    // expects.
    Assert.True(file.SavePageInConfigurationFile());

    Assert.StartsWith("sig" + System.Environment.NewLine + "<?xml", File.ReadAllText(usrBin));
    // A fresh reader sees the added carousel, so the save persisted the in-memory change; a page
    // name that is absent yields null.
    Assert.Equal(2, new WPKGetPageBinFile(usrBin).GetPage("Carousel").Carousels.Count);
    Assert.Null(new WPKGetPageBinFile(usrBin).GetPage("Games"));

    // Without a signature in front, the page still loads and is saved as plain XML.
    File.WriteAllText(usrBin, File.ReadAllText(usrBin).Substring(("sig" + System.Environment.NewLine).Length));
    file = new WPKGetPageBinFile(usrBin);
    Assert.Equal(2, file.GetPage("Carousel").Carousels.Count);
    // With no signature in front at load time, the save writes the XML alone.
    Assert.True(file.SavePageInConfigurationFile());
    Assert.StartsWith("<?xml", File.ReadAllText(usrBin));
  }
}
