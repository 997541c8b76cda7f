// Stand-in for the host system's LCD_545.Common assembly: the device configuration held in
// USR.BIN, as XML read and written with XmlSerializer. Only the members that WPKTools calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace LCD_545.Common
{
  public class Configuration
  {
    public GroupPages GroupPages { get; set; }

    public bool IsLoaded()
    {
      return GroupPages != null;
    }

    public void LoadConfigurationFromString(String xml)
    {
      GroupPages = ((Configuration)new XmlSerializer(typeof(Configuration)).Deserialize(new StringReader(xml))).GroupPages;
    }

    /// <summary>
    /// UTF-8 without a byte-order mark, starting with the XML declaration.
    /// </summary>
    public String ConfigurationToXML()
    {
      MemoryStream stream = new MemoryStream();
      using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
      {
        new XmlSerializer(typeof(Configuration)).Serialize(writer, this);
      }
      return Encoding.UTF8.GetString(stream.ToArray());
    }

    public void SaveConfiguration(String path)
    {
      File.WriteAllText(path, ConfigurationToXML());
    }

    /// <summary>
    /// The live page, so changes to it are part of the configuration; null when there is none.
    /// </summary>
    public Page GetPageById(int id)
    {
      return GroupPages.Pages.Find(page => page.Id == id.ToString());
    }

    /// <summary>
    /// One page on its own, as a game's USR.BIN holds it; any text before the XML is skipped.
    /// </summary>
    public Page LoadPageFromString(String text)
    {
      return (Page)new XmlSerializer(typeof(Page)).Deserialize(new StringReader(text.Substring(text.IndexOf('<'))));
    }
  }

  public class GroupPages
  {
    public String Version { get; set; }
    public List<PageMap> PageMaps { get; set; } = new List<PageMap>();
    public List<Page> Pages { get; set; } = new List<Page>();

    /// <summary>
    /// The page id kept for a page name, such as 0 for "Carousel"; -1 when the name is unknown.
    /// </summary>
    public int GetPageMap(String name)
    {
      PageMap map = PageMaps.Find(m => m.Name == name);
      return map == null ? -1 : map.Id;
    }
  }

  public class PageMap
  {
    [XmlAttribute] public String Name { get; set; }
    [XmlAttribute] public int Id { get; set; }
  }

  public class Page
  {
    [XmlAttribute] public String Id { get; set; }
    [XmlAttribute] public String Type { get; set; }
    public List<Carousel> Carousels { get; set; } = new List<Carousel>();
    public List<Animation> Animations { get; set; } = new List<Animation>();
  }

  public class Carousel
  {
    public int CarouselAuto { get; set; }
    public String Enabled { get; set; }
    public Schedule Schedule { get; set; } = new Schedule();
    public List<Animation> Animations { get; set; } = new List<Animation>();
  }

  public class Schedule
  {
    public String DateFrom { get; set; }
    public String DateTo { get; set; }
    public String Days { get; set; }
    public String HourFrom { get; set; }
    public String HourTo { get; set; }
  }

  public class Animation
  {
    [XmlAttribute] public String Id { get; set; }
    [XmlAttribute] public String TopWayVaribleAnimation { get; set; }
    [XmlAttribute] public String TopWayVaribleEnabled { get; set; }
    [XmlAttribute] public int Time { get; set; }
    [XmlAttribute] public int Order { get; set; }
    [XmlAttribute] public int GotoPage { get; set; }
  }
}
