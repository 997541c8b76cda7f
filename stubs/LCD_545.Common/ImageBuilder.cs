// Stand-in for the host system's LCD_545.Common assembly: device images, package folder
// signatures and the image and version constants. Only the members that WPKTools calls.
// The device image format here is this stand-in's own: width and height (Int32 each), then
// one RGB565 pixel (UInt16) per point, row by row.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace LCD_545.Common
{
  public static class ImageBuilder
  {
    /// <summary>
    /// An image (bmp, png, jpg) becomes a device .bin of the same name; the image is removed.
    /// </summary>
    public static void ConvertToBin(String imagePath)
    {
      using (MemoryStream source = new MemoryStream(File.ReadAllBytes(imagePath)))
      using (Bitmap image = new Bitmap(source))
      using (BinaryWriter writer = new BinaryWriter(File.Create(Path.ChangeExtension(imagePath, ".bin"))))
      {
        writer.Write(image.Width);
        writer.Write(image.Height);
        for (int y = 0; y < image.Height; y++)
        {
          for (int x = 0; x < image.Width; x++)
          {
            Color c = image.GetPixel(x, y);
            writer.Write((UInt16)(((c.R >> 3) << 11) | ((c.G >> 2) << 5) | (c.B >> 3)));
          }
        }
      }
      File.Delete(imagePath);
    }

    /// <summary>
    /// A device .bin becomes a .bmp of the same name; the .bin is removed.
    /// </summary>
    public static void CreateBMPFile(String binPath)
    {
      using (BinaryReader reader = new BinaryReader(new MemoryStream(File.ReadAllBytes(binPath))))
      using (Bitmap image = new Bitmap(reader.ReadInt32(), reader.ReadInt32()))
      using (FileStream target = File.Create(Path.ChangeExtension(binPath, ".bmp")))
      {
        for (int y = 0; y < image.Height; y++)
        {
          for (int x = 0; x < image.Width; x++)
          {
            int p = reader.ReadUInt16();
            image.SetPixel(x, y, Color.FromArgb((p >> 11) << 3, ((p >> 5) & 0x3F) << 2, (p & 0x1F) << 3));
          }
        }
        image.Save(target, ImageFormat.Bmp);
      }
      File.Delete(binPath);
    }
  }

  public static class Shared
  {
    /// <summary>
    /// Hex SHA-1 over the relative names and contents of the folder's files, in name order.
    /// </summary>
    public static String CreateFolderSignature(String path)
    {
      String root = Path.GetFullPath(path);
      using (SHA1 sha = SHA1.Create())
      using (CryptoStream hash = new CryptoStream(Stream.Null, sha, CryptoStreamMode.Write))
      {
        foreach (String file in Directory.GetFiles(root, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
        {
          byte[] name = Encoding.UTF8.GetBytes(file.Substring(root.Length).Replace('\\', '/') + "\0");
          hash.Write(name, 0, name.Length);
          byte[] content = File.ReadAllBytes(file);
          hash.Write(content, 0, content.Length);
        }
        hash.FlushFinalBlock();
        return BitConverter.ToString(sha.Hash).Replace("-", String.Empty);
      }
    }
  }

  /// <summary>
  /// The device images a package names, by their ANI number.
  /// </summary>
  public enum ANIReference
  {
    AZUL_ROSCA = 14,
    VERDE_BOX = 15,
    PlaySafe_BANNER = 16
  }

  public static class Constants
  {
    public static readonly String INTOUCH43_VERSION = "5.4.5";
  }
}
