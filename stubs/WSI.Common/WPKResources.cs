// Stand-in for the host system's WSI.Common assembly: the package table of the host database,
// replaced by a small store with one file per package id in ./WPKDatabase. Only the members
// that WPKTools calls.
using System;
using System.IO;
using System.Xml.Serialization;

namespace WSI.Common
{
  public class WPKResourceModel
  {
    public int Id { get; set; } = -1;
    public String Name { get; set; }
    public Int64 ResourceId { get; set; }
    public String Extension { get; set; }
    public String Signature { get; set; }
    public String Version { get; set; }
    public Byte[] Data { get; set; }

    public String FileName
    {
      get { return Name + Extension; }
    }

    public WPKResourceModel()
    {
    }

    public WPKResourceModel(int Id, String Name, Int64 ResourceId, String Extension, String Signature, String Version, MemoryStream Data)
    {
      this.Id = Id;
      this.Name = Name;
      this.ResourceId = ResourceId;
      this.Extension = Extension;
      this.Signature = Signature;
      this.Version = Version;
      this.Data = Data.ToArray();
    }
  }

  public static class WPKResources
  {
    /// <summary>
    /// Readers and writers on other threads (WPKResource) take turns, as in a database.
    /// </summary>
    private static readonly Object Store = new Object();

    private static String PathOf(int id)
    {
      return Path.Combine(Path.Combine(Directory.GetCurrentDirectory(), "WPKDatabase"), id + ".xml");
    }

    public static Boolean ExistsWPK(int id)
    {
      return File.Exists(PathOf(id));
    }

    /// <summary>
    /// Inserts the package or replaces the one stored under its id.
    /// </summary>
    public static Boolean SaveWPK(WPKResourceModel model)
    {
      Directory.CreateDirectory(Path.GetDirectoryName(PathOf(model.Id)));
      lock (Store)
      using (FileStream file = File.Create(PathOf(model.Id)))
      {
        new XmlSerializer(typeof(WPKResourceModel)).Serialize(file, model);
      }
      return true;
    }

    public static Boolean LoadWPK(int id, out WPKResourceModel model, Boolean withoutData)
    {
      model = null;
      if (!ExistsWPK(id))
      {
        return false;
      }
      lock (Store)
      using (FileStream file = File.OpenRead(PathOf(id)))
      {
        model = (WPKResourceModel)new XmlSerializer(typeof(WPKResourceModel)).Deserialize(file);
      }
      return true;
    }

    public static void ReadWPKResourceIdAndSignature(int id, out Int64 resourceId, out String signature)
    {
      WPKResourceModel model;
      LoadWPK(id, out model, false);
      resourceId = model == null ? 0 : model.ResourceId;
      signature = model == null ? null : model.Signature;
    }
  }
}
