/*
 * Reads one page out of a USR.BIN file, which holds a signature followed by configuration XML, and
 * writes the configuration back under that signature. GetPage fills both the signature and the
 * configuration that SavePageInConfigurationFile writes. Saving therefore relies on a successful
 * GetPage, and any change a caller makes to the returned page is what gets saved.
 */
using System;
using System.IO;

using LCD_545.Common;
using Wigos.Logger;

namespace WPKTools
{
   public class WPKGetPageBinFile
   {
      private readonly String _userBinFile;

      /// <summary>
      /// Text before the first "&lt;" of the file. It is put back in front of the XML when saving.
      /// </summary>
      private String _firma;
      private String _xml;
      private Configuration _userBinConfiguration = new Configuration();

      

      public WPKGetPageBinFile(String UserBinFile)
      {
         _userBinFile = UserBinFile;
      }

      public String Firma
      {
         get { return _firma; }
      }

      public String XML
      {
         get { return _xml; }
      }

      public Configuration UserBinConfiguration
      {
         get { return _userBinConfiguration; }
      }

      
      /// <summary>
      /// Maps the page name to a page id through GetPageMap and returns that page. A missing or
      /// invalid file logs a warning and returns null. Any exception also returns null.
      /// </summary>
      public Page GetPage(String NamePageMap)
      {
         try
         {
            if (File.Exists(_userBinFile))
            {
               if (GetSignatureAndXML())
               {
                  UserBinConfiguration.LoadConfigurationFromString(_xml);
                  
                  int idmap = UserBinConfiguration.GroupPages.GetPageMap(NamePageMap);

                  return UserBinConfiguration.GetPageById(idmap);
               }
               else
               {
                  Log.Warning(String.Format("{0} file is not valid", _userBinFile));
               }
            }
            else
            {
               Log.Warning(String.Format("There is no directory {0} ", _userBinFile));

            }

            return null;
         }
         catch (Exception)
         {
            return null;
         }
      }

      public Boolean SavePageInConfigurationFile()
      {
         if (_userBinConfiguration != null)
         {
            _userBinConfiguration.SaveConfiguration(_userBinFile);
            // SaveConfiguration writes only the XML, so the file is read again and rewritten with
            // the signature in front.
            return AddSignatureToXML();
         }

         return false;
      }

      private Boolean GetSignatureAndXML()
      {
         if (File.Exists(_userBinFile))
         {
            String fileString = File.ReadAllText(_userBinFile);
            // Throws when the file has no "<", because Substring gets -1. The signature may be empty.
            _firma = fileString.Substring(0, fileString.IndexOf("<"));
            // The XML is everything from the first "<" on.
            _xml = fileString.Substring(_firma.Length);

            if (String.IsNullOrEmpty(_xml))
            {
               return false;
            }

            return true;
         }
         return false;
      }

      private Boolean AddSignatureToXML()
      {
         
         if (File.Exists(_userBinFile))
         {
            try
            {
               String content = File.ReadAllText(_userBinFile);

               // If no signature was read, a null _firma joins as empty text and the file keeps
               // the bare XML.
               content = _firma + content;              

               File.WriteAllText(_userBinFile, content);
               return true;
            }
            catch (Exception)
            {
               return false;
            }
         }

         return false;
      }
   }
}
