/*
 * Exercises the pack side of the tool on a sandbox package: loading and saving the USR.BIN
 * configuration, editing carousels and their bitmaps, adding and removing a game, and building a
 * client package into the store. Loaded is the shared starting point: it writes three carousel
 * bitmaps and loads the folder's configuration into a new tool's Pack. After LoadConfiguration,
 * Pack methods work on that in-memory configuration. SaveConfiguration is what writes the
 * configuration back to USR.BIN.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LCD_545.Common;
using WPKTools;
using WSI.Common;
using Xunit;

public class PackTests
{
  /// <summary>
  /// A package folder with Carousel/CAR_01_01, CAR_01_02 and CAR_02_01, loaded by a new tool.
  /// </summary>
  static WPKTool Loaded(string root, out string dir)
  {
    dir = Sandbox.Package(root, "pkg", 2, 1);
    Directory.CreateDirectory(Path.Combine(dir, "Carousel"));
    // The files are written in reverse name order, yet ConfigurationLoadsAndSaves expects them
    // listed in name order.
    foreach (string name in new[] { "CAR_02_01", "CAR_01_02", "CAR_01_01" })
    {
      // These bitmaps pass checkImagesSizes; CarouselsEdited rewrites one with 481 in place of 30
      // to make that check fail.
      Sandbox.Image(Path.Combine(dir, "Carousel", name + ".bmp"), 30, 1, false);
    }
    WPKTool tool = new WPKTool(545);
    Assert.True(tool.Pack.LoadConfiguration(dir));
    return tool;
  }

  /// <summary>
  /// Every carousel built here has all seven day flags set and the same hour window, so only the
  /// date range can make two of them clash in CheckCarouselDates.
  /// </summary>
  static Carousel Scheduled(string from, string to)
  {
    return new Carousel { Enabled = "True", Schedule = new Schedule { DateFrom = from, DateTo = to, Days = "1,1,1,1,1,1,1", HourFrom = "10:00", HourTo = "12:00" } };
  }

  [Fact]
  public void ConfigurationLoadsAndSaves()
  {
    string dir;
    WPKTool tool = Loaded(Sandbox.Fresh("config"), out dir);
    List<Tuple> files = tool.Pack.GetCarouselsFilenamesFromXML();
    Assert.Equal(2, tool.Pack.GetCarousels().Count);
    // Two carousels own three files; each triple gives a number, the file name and a second
    // number, in file-name order.
    Assert.Equal(new[] { "300 CAR_01_01 3000", "301 CAR_01_02 3010", "302 CAR_02_01 3020" }, files.ConvertAll(t => t.Item1 + " " + t.Item2 + " " + t.Item3));

    Assert.True(tool.Pack.SaveConfiguration());
    // USR.BIN now starts with the pack's folder signature, which differs from the text the package
    // was built with.
    Assert.StartsWith(tool.Pack.FolderSignature + System.Environment.NewLine + "<?xml", File.ReadAllText(Path.Combine(dir, "Project", "THMT", "USR.BIN")));
    Assert.NotEqual("pkg", tool.Pack.FolderSignature);
  }

  [Fact]
  public void CarouselsEdited()
  {
    string dir;
    WPKTool tool = Loaded(Sandbox.Fresh("carousels"), out dir);
    WPKPack_545 pack = tool.Pack;
    // RemoveCarousel deletes that carousel's bitmaps from the carousel folder as well as the
    // entry, leaving only CAR_01_01.bmp.
    pack.RemoveCarousel(pack.GetCarousels()[0]);
    Assert.Equal(new[] { "CAR_01_01.bmp" }, Directory.GetFiles(pack.GetCarouselDir(dir)).Select(Path.GetFileName));
    Assert.Single(pack.GetCarousels());

    Carousel added = new Carousel { Animations = { new Animation { TopWayVaribleAnimation = "303", Time = 7 } } };
    pack.AddCarousel(added);
    Assert.True(pack.IsInCarousels(added));
    // LastImageNumberTopway reports the added animation number 303. The new carousel's first file
    // is named CAR_02_01, a name whose bitmap the removal above deleted.
    Assert.Equal(303, pack.LastImageNumberTopway());
    Assert.Equal("CAR_02_01", pack.GetCarouselFiles(added)[0].name);

    Carousel may = Scheduled("01/05/2026", "20/05/2026");
    // An overlapping range in another carousel makes the check false, and a disjoint range makes
    // it true. The carousel itself sits in both lists without counting as a clash.
    Assert.False(pack.CheckCarouselDates(may, new List<Carousel> { may, Scheduled("13/05/2026", "30/05/2026") }));
    Assert.True(pack.CheckCarouselDates(may, new List<Carousel> { may, Scheduled("13/06/2026", "30/06/2026") }));

    Assert.True(pack.checkImagesSizes());
    Sandbox.Image(Path.Combine(pack.GetCarouselDir(dir), "CAR_02_01.bmp"), 481, 1, false);
    // Rewriting one carousel bitmap with 481 in place of 30 is enough to make the size check fail.
    Assert.False(pack.checkImagesSizes());
  }

  [Fact]
  public void GameAddedAndRemoved()
  {
    string root = Sandbox.Fresh("game");
    string game = Path.Combine(root, "game");
    Directory.CreateDirectory(game);
    // A game folder holds its own USR.BIN page with one animation number, plus a matching ANI
    // bitmap, and LoadGameConfiguration accepts it.
    File.WriteAllText(Path.Combine(game, "USR.BIN"), "<Page Id=\"9\"><Animations><Animation TopWayVaribleAnimation=\"500\" /></Animations></Page>");
    Sandbox.Image(Path.Combine(game, "ANI500.bmp"), 10, 1);
    Assert.True(new WPKTool(545).Pack.LoadGameConfiguration(game));
    string dir;
    WPKTool tool = Loaded(root, out dir);
    string ani = Path.Combine(dir, "Project", "THMT", "ANI500.bin");

    // AddGame writes the game's image into the package as ANI500.bin right away; the page with Id
    // 9 reaches USR.BIN through SaveConfiguration.
    tool.Pack.AddGame(tool.Pack.UsrBinGameToConfiguration(game), game, dir);
    Assert.True(File.Exists(ani));
    tool.Pack.SaveConfiguration();
    Assert.Contains("Id=\"9\"", File.ReadAllText(Path.Combine(dir, "Project", "THMT", "USR.BIN")));

    // RemoveGame deletes the game's ANI file, and once saved, USR.BIN no longer holds the page.
    tool.Pack.RemoveGame(dir);
    tool.Pack.SaveConfiguration();
    Assert.False(File.Exists(ani));
    Assert.DoesNotContain("Id=\"9\"", File.ReadAllText(Path.Combine(dir, "Project", "THMT", "USR.BIN")));
  }

  [Fact]
  public void ClientPackageBuiltAndStored()
  {
    string root = Sandbox.Fresh("build");
    WPKTool tool = new WPKTool(545);
    // A package is stored first, and its Kernel.txt text is what the extracted client build
    // reports below.
    Assert.True(tool.Pack.SaveWPKtoDB(Sandbox.Wpk(Sandbox.Package(Path.Combine(root, "stored"), "stored", 1))));
    string dir;
    tool = Loaded(root, out dir);
    Directory.CreateDirectory(Path.Combine(dir, "Images"));
    Sandbox.Image(Path.Combine(dir, "Images", "AZUL_ROSCA.bmp"), 40, 1, false);

    // A Client build stores the folder signature as the model's signature. It yields only the ANI
    // bin files (ANI014 plus three carousel images) and no Images or Carousel source folders.
    tool.Pack.CompressAndSave(WPKBase.PackageMode.Client);
    WPKResourceModel model;
    Assert.True(WPKResources.LoadWPK(545, out model, false));
    Assert.Equal(tool.Pack.FolderSignature, model.Signature);
    tool.Unpack.ExtractFileFromDB_GUI(Path.Combine(root, "out"));
    string package = Path.Combine(root, "out", "LCD_545");
    Assert.StartsWith(model.Signature, File.ReadAllText(Path.Combine(package, "Project", "THMT", "USR.BIN")));
    Assert.Equal("stored", File.ReadAllText(Path.Combine(package, "Kernel.txt")));
    Assert.Equal(new[] { "ANI014.bin", "ANI300.bin", "ANI301.bin", "ANI302.bin" }, Directory.GetFiles(Path.Combine(package, "Project", "THMT"), "ANI*").Select(Path.GetFileName).OrderBy(n => n));
    Assert.False(Directory.Exists(Path.Combine(package, "Images")) || Directory.Exists(Path.Combine(package, "Carousel")));

    Directory.CreateDirectory(Path.Combine(root, "pkg"));
    // With a pkg folder created beside the target, GenerateAndSaveWPK returns false and writes no
    // .wpk file.
    Assert.False(tool.Pack.GenerateAndSaveWPK(Path.Combine(root, "pkg.wpk")));
    Assert.False(File.Exists(Path.Combine(root, "pkg.wpk")));
  }
}
