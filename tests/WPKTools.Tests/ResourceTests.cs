using System;
using System.Diagnostics;
using System.IO;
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
    Assert.True(done());
  }

  [Fact]
  public void DownloadsThenSaves()
  {
    string root = Sandbox.Fresh("resource");
    Assert.True(new WPKTool(545).Pack.SaveWPKtoDB(Sandbox.Wpk(Sandbox.Package(Path.Combine(root, "in"), "pkg", 1))));
    long id;
    string signature;
    WPKResources.ReadWPKResourceIdAndSignature(545, out id, out signature);
    WPKResource resource = new WPKResource(545) { FilteredElements = new string[0] };
    int updates = 0;
    resource.UpdateStatus += (s, e) => updates++;
    try
    {
      Until(() => resource.Ready);
      Assert.Equal(signature, resource.Model.Signature);
      Assert.True(File.Exists(Path.Combine(root, "WPKPackages", "LCD_545", "Images", "AZUL_ROSCA.bmp")));

      Assert.True(resource.Tool.Pack.LoadConfiguration(resource.TempWPKDirectory));
      resource.Save();
      Until(() => resource.Ready);
      WPKResources.ReadWPKResourceIdAndSignature(545, out id, out signature);
      Assert.Equal(signature, resource.Model.Signature);
      Assert.NotEqual(Constants.INTOUCH43_VERSION, signature);
      Assert.True(updates > 0);

      WPKResourceModel model;
      WPKResources.LoadWPK(545, out model, false);
      model.Signature = "changed";
      WPKResources.SaveWPK(model);
      Until(() => resource.Ready && resource.Model.Signature == "changed");
    }
    finally
    {
      resource.MainThread.Abort();
    }
  }
}
