/*
 * Drives the background WPKResource watcher for package ids 545 and 12 against a store filled by
 * the pack tool. The resource downloads and exports on its own thread, so Until polls a condition
 * every 100 ms for up to 60 seconds. Each method stops its watcher threads in finally so they do
 * not outlive it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using LCD_545.Common;
using WPKTools;
using WSI.Common;
using Xunit;

public class ResourceTests
{
  static void Until(Func<bool> done)
  {
    Stopwatch watch = Stopwatch.StartNew();
    while (!done() && watch.Elapsed.TotalSeconds < 60)
    {
      Thread.Sleep(100);
    }
    // The condition is checked once more after the loop, so a timeout becomes a failed assertion.
    Assert.True(done());
  }

  [Fact]
  public void DownloadsThenSaves()
  {
    string root = Sandbox.Fresh("resource");
    Assert.True(new WPKTool(545).Pack.SaveWPKtoDB(Sandbox.Wpk(Sandbox.Package(Path.Combine(root, "in"), "pkg", 2))));
    long id;
    string signature;
    WPKResources.ReadWPKResourceIdAndSignature(545, out id, out signature);
    // FilteredElements names the entries exported as bitmaps; AZUL_ROSCA then appears under
    // WPKPackages/LCD_545/Images.
    WPKResource resource = new WPKResource(545) { FilteredElements = new[] { "AZUL_ROSCA", "Carousel" } };
    int updates = 0;
    resource.UpdateStatus += (s, e) => updates++;
    try
    {
      Until(() => resource.Ready);
      Assert.Equal(signature, resource.Model.Signature);
      Assert.True(File.Exists(Path.Combine(root, "WPKPackages", "LCD_545", "Images", "AZUL_ROSCA.bmp")));

      Assert.True(resource.Tool.Pack.LoadConfiguration(resource.TempWPKDirectory));
      // Save stores the loaded folder back. Afterwards the stored signature matches the model, is
      // no longer the INTOUCH43 constant, and at least one status event has fired.
      resource.Save();
      Until(() => resource.Ready);
      WPKResources.ReadWPKResourceIdAndSignature(545, out id, out signature);
      Assert.Equal(signature, resource.Model.Signature);
      Assert.NotEqual(Constants.INTOUCH43_VERSION, signature);
      Assert.True(updates > 0);

      // A package with other carousels, stored elsewhere under a new signature, is exported anew.
      Assert.True(new WPKTool(545).Pack.SaveWPKtoDB(Sandbox.Wpk(Sandbox.Package(Path.Combine(root, "next"), "next", 1, 1, 1))));
      WPKResourceModel model;
      WPKResources.LoadWPK(545, out model, false);
      // Changing only the stored signature is enough for the watcher to export again, which brings
      // in the next package's three carousel bitmaps.
      model.Signature = "changed";
      WPKResources.SaveWPK(model);
      Until(() => resource.Ready && resource.Model.Signature == "changed");
      string carousel = Path.Combine(root, "WPKPackages", "LCD_545", "Carousel");
      Assert.Equal(new[] { "CAR_01_01.bmp", "CAR_02_01.bmp", "CAR_03_01.bmp" }, Array.ConvertAll(Directory.GetFiles(carousel, "*.bmp"), Path.GetFileName).OrderBy(f => f));
    }
    finally
    {
      resource.MainThread.Abort();
    }
  }

  [Fact]
  public void FailedDownloadRetriesAndOtherIdsAreWatched()
  {
    Sandbox.Fresh("resources");
    WPKResource failed = new WPKResource(545) { FilteredElements = new string[0] };
    WPKResource other = new WPKResource(12);
    try
    {
      Assert.True(failed.MainThread.IsBackground);
      // With an empty filter list, the id 545 run reaches DOWNLOAD_ERROR while Status stays
      // DOWNLOADING.
      Until(() => failed.ProcessStatus == WPKResource.ProcessStatusCode.DOWNLOAD_ERROR);
      Assert.Equal(WPKResource.WPKResourceStatus.DOWNLOADING, failed.Status);

      // The second watcher, for id 12, becomes ready with the stored signature once a model for
      // that id is saved.
      WPKResources.SaveWPK(new WPKResourceModel(12, "LCD_12", 0, ".wpk", "stored", "1", new MemoryStream(new byte[1])));
      Until(() => other.Ready && other.Model.Signature == "stored");
    }
    finally
    {
      failed.MainThread.Abort();
      other.MainThread.Abort();
    }
  }
}
