/*
 * Provides file-system helpers and a base class for working on an unpacked package. Misc deletes,
 * creates and copies files and folders: it clears file attributes before overwriting or deleting,
 * polls until a folder change is visible, and logs folder errors instead of throwing them. WPKBase
 * builds every working path from TempDirectory and PackageName; PackageName defaults from WPKId.
 * It reads and writes the USR.BIN file under Project\THMT, takes a version string out of a sibling
 * DLL, and checks carousel schedules against each other. The carousel methods read page "0" from
 * whatever Config holds at the time, so Config has to be loaded first, for instance by
 * UsrBinToConfiguration.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using System.Threading;
using Wigos.Logger;

namespace WPKTools
{
    /// <summary>
    /// Folder helpers log and swallow their exceptions, while the file helpers and CopyDirectories
    /// let them propagate to the caller.
    /// </summary>
    public static class Misc
    {
        #region Paths

        /// <summary>
        /// The folder starts out empty. Both steps only log failures, so a caller gets no exception
        /// if the folder could not be cleared.
        /// </summary>
        public static void CreateOrRecreateDirectory(String DirectoryPath)
        {
            DeleteDirectory(DirectoryPath);
            CreateDirectory(DirectoryPath);
        }
        /// <summary>
        /// Fixed 500 ms pause used by the polling loops in DeleteDirectory and CreateDirectory.
        /// </summary>
        private static void Wait()
        {
            Thread.Sleep(500);
        }
        
        /// <summary>
        /// Copies SourcePath into TargetPath as a subfolder named after the source's last segment.
        /// For example Src\Images copied into Out gives Out\Images. Anything already in Out\Images
        /// is deleted first, so the result holds only the source's content.
        /// </summary>
        public static void CopyDirectories(String SourcePath, String TargetPath)
        {
            
            DirectoryInfo DirectorySource = new DirectoryInfo(SourcePath);
            // The subfolder list is taken before any copying starts, and the recursion below walks
            // this list.
            DirectoryInfo[] DirectoryInfoList = DirectorySource.GetDirectories();
            String currentPath = Path.Combine(TargetPath, DirectorySource.Name);

            CreateOrRecreateDirectory(currentPath);

            foreach (FileInfo fileInfo in DirectorySource.GetFiles())
            {
                String destPath = Path.Combine(currentPath, fileInfo.Name);
                // The read-only flag is cleared so that the overwrite below can succeed. This
                // matters when the earlier delete failed and was only logged.
                if (File.Exists(destPath))
                {
                    File.SetAttributes(destPath, FileAttributes.Normal);
                }
                fileInfo.CopyTo(destPath, true);
            }

            foreach (var dir in DirectoryInfoList)
            {
                // The new copy is passed as the target, so each child lands under its parent's
                // copy. Src\Images\Big therefore becomes Out\Images\Big.
                CopyDirectories(dir.FullName, currentPath);
            }
        }
        
        /// <summary>
        /// Deletes each file by its full name. Files that no longer exist are skipped by
        /// DeleteFile.
        /// </summary>
        public static void DeleteFiles(FileInfo[] Files)
        {
            foreach(var fileInfo in Files)
            {
                DeleteFile(fileInfo.FullName);
            }
        }
        
        /// <summary>
        /// Attributes are reset to Normal so that read-only or hidden files can be deleted. A
        /// missing path does nothing. Other errors propagate.
        /// </summary>
        public static void DeleteFile(String FilePath)
        {
            if (File.Exists(FilePath))
            {
                File.SetAttributes(FilePath, FileAttributes.Normal);
                File.Delete(FilePath);
            }
        }

        /// <summary>
        /// Deletes recursively and then returns only once Directory.Exists reports false, checking
        /// every 500 ms.
        /// </summary>
        public static void DeleteDirectory(String DirectoryPath)
        {
            try
            {
                if (Directory.Exists(DirectoryPath))
                {
                    Directory.Delete(DirectoryPath, true);
                    while (Directory.Exists(DirectoryPath))
                    {
                        Wait();
                    }
                }
            }
            catch (Exception Ex)
            {
                // The error is only logged, so callers cannot tell that the folder may still
                // exist.
                Log.Exception(Ex);  
            }
        }

        /// <summary>
        /// Mirror of DeleteDirectory: it creates the folder and waits until it is reported as
        /// present. An existing folder is left untouched.
        /// </summary>
        public static void CreateDirectory(String DirectoryPath)
        {
            try
            {
                if (!Directory.Exists(DirectoryPath))
                {
                    Directory.CreateDirectory(DirectoryPath);
                    while (!Directory.Exists(DirectoryPath))
                    {
                        Wait();
                    }
                }
            }
            catch (Exception Ex)
            {
                Log.Exception(Ex);  
            }
        }

        public static Boolean GetWPKIdByResourceName(String WPKPath, out Int32 WPKId)
        {
            // Zero means "no id", so a file named LCD_0.wpk is reported as false even though it
            // parses.
            WPKId = GetWPKIdByResourceName(WPKPath);
            return WPKId != 0;
        }

        /// <summary>
        /// Requires the extension ".wpk" in exactly that case, because == compares ordinally. It
        /// removes every "LCD_" and parses the rest. "LCD_545.wpk" gives "545", which returns 545.
        /// "LCD_545.WPK" or "LCD_A.wpk" return 0.
        /// </summary>
        public static Int32 GetWPKIdByResourceName(String WPKPath)
        {
            int WPKid;
            if (System.IO.Path.GetExtension(WPKPath) == ".wpk"
                && Int32.TryParse(Path.GetFileNameWithoutExtension(WPKPath).Replace("LCD_", String.Empty), out WPKid))
            {
                return WPKid;
            }
            return 0;
        }
        #endregion
        #region Serialization
        /// <summary>
        /// Makes a deep copy by writing obj as XML into memory and reading it back. Only what
        /// XmlSerializer handles survives the copy, and T needs to be serializable by it.
        /// </summary>
        public static T Clone<T>(T obj)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            MemoryStream memStream = new MemoryStream();
            serializer.Serialize(memStream, obj);
            // Rewinds the stream, because Deserialize reads from the current position, which is
            // the end after writing.
            memStream.Seek(0, SeekOrigin.Begin);
            return (T)serializer.Deserialize(memStream);
        }
        #endregion
    }

    #region Class WPKBase
    public class WPKBase
    {
        #region Enum
        public enum PackageMode
        {
            Full, Client, Game
        };
        #endregion
        #region Constants

        /// <summary>
        /// Evaluated once per instance, as the TMP folder under the application base directory. It
        /// does not depend on TempDirectory.
        /// </summary>
        public String TMPBaseDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TMP");

        #endregion
        #region Class Attributes
        /// <summary>
        /// Backing fields for Config, PackageName and TempDirectory. Null means "use the default".
        /// </summary>
        internal LCD_545.Common.Configuration m_config = null;
        internal String m_package_name = null;
        internal String m_temp_directory = null;
        #endregion
        #region Public Properties

        public Int32 WPKId { get; set; }
        /// <summary>
        /// With TempDirectory "Work" and WPKId 545 this gives Work\LCD_545.wpk.
        /// </summary>
        public String TempWPKFile
        {
            get
            {
                return Path.Combine(TempDirectory, PackageName);
            }
        }
        public String UpdateFolder
        {
            get
            {
                // Uses the process's current directory rather than the base directory, so the
                // result follows any change of current directory.
                return Path.Combine(Directory.GetCurrentDirectory(), "Update");
            }
        }
        #endregion
        #region Internal Properties

        /// <summary>
        /// The configuration is created on first read. Assigning null makes the next read create a
        /// new, empty one.
        /// </summary>
        internal LCD_545.Common.Configuration Config
        {
            get
            {
                if (m_config == null)
                {
                    m_config = new LCD_545.Common.Configuration();
                }
                return m_config;
            }
            set
            {
                m_config = value;
            }
        }
        public String PackageName
        {
            get
            {
                if (m_package_name == null)
                {
                    // Rebuilt on every read from WPKId while no name is set. Setting null returns
                    // to this default.
                    return "LCD_" + WPKId + ".wpk";
                }
                return m_package_name;
            }
            set
            {
                m_package_name = value;
            }
        }
        internal String FolderName
        {
            get
            {
                // The package name without its extension, for example LCD_545.
                return Path.GetFileNameWithoutExtension(PackageName);
            }
        }
        public String TempDirectory
        {
            get
            {
                if (m_temp_directory == null)
                {
                    // Defaults to the application base directory until a directory is assigned.
                    return AppDomain.CurrentDomain.BaseDirectory;
                }
                return m_temp_directory;
            }
            set
            {
                m_temp_directory = value;
            }
        }
        public String TempWPKDirectory
        {
            get
            {
                // The folder the package is unpacked into, for example Work\LCD_545. ImagesDir,
                // CarouselDir and THMTDirInTemp are all built under it.
                return GetTempWPKDirectory(TempDirectory);
            }
        }
        public String GetTempWPKDirectory(String path)
        {
            return Path.Combine(path, Path.GetFileNameWithoutExtension(PackageName));
        }
        internal String THMTDirInTemp
        {
            get
            {
                // For example Work\LCD_545\Project\THMT, where USR.BIN is kept.
                return GetTHMTInFolder(TempWPKDirectory);
            }
        }
        public String ImagesDir
        {
            get
            {
                return Path.Combine(TempWPKDirectory, "Images");
            }
        }     
        public String CarouselDir
        {
            get
            {
                return GetCarouselDir(TempWPKDirectory);
            }
        }
        /// <summary>
        /// Set by ConfigurationToUsrBin and written as the first line of USR.BIN.
        /// </summary>
        public String FolderSignature { get; set; }
        #endregion
        #region Public Methods
        public String GetCarouselDir(String path)
        {
            return Path.Combine(path, "Carousel");
        }
        public Int32 LastImageNumberTopway()
        {
            // Returns the largest animation number in page "0". For the numbers "3", "12" and "7"
            // it returns 12. With no animations it returns 0. int.Parse throws if a number is not
            // numeric.
            List<Tuple> TuplesList = GetCarouselsFilenamesFromXML();

            int iLastNumberImage = 0;
            foreach (Tuple var in TuplesList)
            {
                int iImage = int.Parse(var.Item1);
                if (iLastNumberImage < iImage)
                {
                    iLastNumberImage = iImage;
                }
            }

            return iLastNumberImage;
        }
        public List<Tuple> GetCarouselsFilenamesFromXML()
        {
            // Builds one tuple per animation of page "0", in carousel order and then animation
            // order. Item1 holds the animation number, Item2 a name made from 1-based positions
            // padded to two digits, and Item3 the time. The second animation of the third carousel
            // becomes CAR_03_02. PadLeft never truncates, so a position of 100 stays "100". If
            // there is no page "0", the list is empty.
            List<Tuple> TupleList = new List<Tuple>();

            LCD_545.Common.Page pageMain = this.Config.GroupPages.Pages.Find(page => page.Id == "0");

            if (pageMain != null)
            {
                for (int n1 = 0; n1 < pageMain.Carousels.Count; n1++)
                {
                    LCD_545.Common.Carousel carrousel = pageMain.Carousels[n1];

                    for (int n2 = 0; n2 < carrousel.Animations.Count; n2++)
                    {
                        LCD_545.Common.Animation animation = carrousel.Animations[n2];

                        string aniNumber = animation.TopWayVaribleAnimation;
                        string fileName = "CAR_" + (n1 + 1).ToString().PadLeft(2, '0') + "_" + (n2 + 1).ToString().PadLeft(2, '0');
                        string time = animation.Time.ToString();

                        TupleList.Add(new Tuple(aniNumber, fileName, time));
                    }
                }
            }

            return TupleList;
        }
        /// <summary>
        /// Get all carousels of PageMain
        /// </summary>
        public List<LCD_545.Common.Carousel> GetCarousels()
        {
            // Find returns null when no page has Id "0", and reading Carousels then throws, unlike
            // GetCarouselsFilenamesFromXML, which returns an empty list in that case.
            return Config.GroupPages.Pages.Find(page => page.Id == "0").Carousels;
        }
        /// <summary>
        /// Get animations and files of a carousel
        /// </summary>
        public List<ItemValues> GetCarouselFiles(LCD_545.Common.Carousel c)
        {
            // Rebuilds the whole tuple list, then looks up each animation of c by its number. The
            // first tuple with that number supplies both the file name and the time.
            List<Tuple> TupleList = GetCarouselsFilenamesFromXML();
            List<ItemValues> itemvalues = new List<ItemValues>();
            
            foreach (LCD_545.Common.Animation item in c.Animations)
            {
                string fileName = TupleList.Find(file => file.Item1 == item.TopWayVaribleAnimation).Item2;
                string time = TupleList.Find(file => file.Item1 == item.TopWayVaribleAnimation).Item3;
                itemvalues.Add(new ItemValues(fileName, time));
            }

            return itemvalues;
        }
        /// <summary>
        /// Get if carousel is in the carousels after save view
        /// </summary>
        public bool IsInCarousels(LCD_545.Common.Carousel current)
        {
            //find in collection carousels the current carousels
            return GetCarousels().FindAll(c => c.GetHashCode() == current.GetHashCode()).Count > 0;
        }
        /// <summary>
        /// Check coincidence carousel with others carousel
        /// </summary>
        public bool CheckCarouselDates(LCD_545.Common.Carousel current, List<LCD_545.Common.Carousel> list)
        {
            //Check if caroussel is not enabled, we don't need to check coincidence 
            if (current.Enabled != "True")
            {
                // Only the exact string "True" counts as enabled. Anything else, including "true",
                // passes without checks. A true result means no conflict was found.
                return true;
            }

            //Remove current carousel from list
            List<LCD_545.Common.Carousel> other_carousels = list.FindAll(c => c.GetHashCode() != current.GetHashCode());


            //Extract only enables carousels
            other_carousels = other_carousels.FindAll(c => c.Enabled == "True");
            // Dates are parsed as dd/MM/yyyy (es-ES). If parsing fails the date becomes
            // DateTime.MinValue, which can make ranges look like they overlap.
            CultureInfo ci = new CultureInfo("es-Es");
            DateTime CurrentDateFrom;
            // Parsed once for the current carousel. The other carousels are parsed per item inside
            // the filter.
            DateTime.TryParse(current.Schedule.DateFrom, ci, DateTimeStyles.None, out CurrentDateFrom);
            DateTime CurrentDateTo;
            DateTime.TryParse(current.Schedule.DateTo, ci, DateTimeStyles.None, out CurrentDateTo);
            //Extract carousels that match in the dates
            List<LCD_545.Common.Carousel> carousels_in_range_date = other_carousels.FindAll(c => {
                DateTime carouselDateFrom;
                DateTime.TryParse(c.Schedule.DateFrom, ci, DateTimeStyles.None, out carouselDateFrom);
                DateTime carouselDateTo;
                DateTime.TryParse(c.Schedule.DateTo, ci, DateTimeStyles.None, out carouselDateTo);

                // Both ends are inclusive, so ranges that share a single day overlap. Take current
                // 01/03–10/03 against other 10/03–20/03: the second test matches because 10/03
                // falls inside the other range. The third test catches a current range that
                // encloses the other one.
                if (CurrentDateFrom >= carouselDateFrom && CurrentDateFrom <= carouselDateTo) { return true; }
                if (CurrentDateTo >= carouselDateFrom && CurrentDateTo <= carouselDateTo) { return true; }
                if (CurrentDateFrom < carouselDateFrom && CurrentDateTo > carouselDateTo) { return true; }

                return false;
            });

            //Navigation in carousel list to find for coincident hours carousel
            foreach (LCD_545.Common.Carousel carousel in carousels_in_range_date)
            {
                // Days is a comma-separated list of flags, compared by position. A conflict needs
                // "1" at the same index in both lists.
                string[] current_week_days = current.Schedule.Days.Split(',');
                string[] other_week_days = carousel.Schedule.Days.Split(',');
                for (int d = 0; d < current_week_days.Length; d++)
                {
                    if (current_week_days[d] == "1" && other_week_days[d] == "1")
                    {
                        // Parsed with the current culture, and each value throws if it cannot be
                        // read. Only the time of day differs, because all four share the parse
                        // date.
                        DateTime carouselHourFrom = DateTime.Parse(carousel.Schedule.HourFrom);
                        DateTime carouselHourTo = DateTime.Parse(carousel.Schedule.HourTo);
                        DateTime currentHourFrom = DateTime.Parse(current.Schedule.HourFrom);
                        DateTime currentHourTo = DateTime.Parse(current.Schedule.HourTo);

                        //Check coincident hours
                        if (currentHourFrom >= carouselHourFrom && currentHourFrom < carouselHourTo)
                        {
                            // Hour ranges are half-open, so back-to-back slots such as 10:00–12:00
                            // and 12:00–14:00 do not conflict. 10:00–12:00 against 11:00–13:00
                            // fails at the second test.
                            return false;
                        }
                        if (currentHourTo > carouselHourFrom && currentHourTo <= carouselHourTo)
                        {
                            return false;
                        }
                        if (currentHourFrom <= carouselHourFrom && currentHourTo >= carouselHourTo)
                        {
                            return false;
                        }
                    }
                }
            }

            // No enabled carousel overlaps on date, weekday and hour.
            return true;
        }
        public String GetTHMTInFolder(String path)
        {
            // Builds path\Project\THMT.
            return Path.Combine(Path.Combine(path, "Project"), "THMT");
        }
        public String GetResource(String resource)
        {
			// Delegates the lookup to WELVOLIA.Common.Resource.String.
			return WELVOLIA.Common.Resource.String(resource);
        }
		/// <summary>
		/// Loads Config from path\Project\THMT\USR.BIN. A missing or empty file returns false and
		/// leaves Config unchanged. Errors from loading the XML propagate.
		/// </summary>
		public Boolean UsrBinToConfiguration(String path)
        {
            String Header = String.Empty;
            String Content = String.Empty;
            String Signature = String.Empty;
            String Version = String.Empty;
            String XML = String.Empty;

            String Filename = Path.Combine(GetTHMTInFolder(path), "USR.BIN");
            if (File.Exists(Filename))
            {
                Content = File.ReadAllText(Filename);
            }

            if (String.IsNullOrEmpty(Content))
            {
                return false;
            }

            // The text before the XML declaration is the header. Signature and version are split
            // out of it but only the XML is used.
            SplitDocument(Content, out Header, out XML);
            SplitHeader(Header, out Signature, out Version);
            
            Config.LoadConfigurationFromString(XML);
            return true;
        }

        /// <summary>
        /// Reads USR.BIN directly in path, without Project\THMT, and parses the whole text as a
        /// page. It returns null if the file is missing or anything throws.
        /// </summary>
        public LCD_545.Common.Page UsrBinGameToConfiguration(String path)
        {
            LCD_545.Common.Page page = null;
            try
            {
                String FilePathAndName = Path.Combine(path, "USR.BIN");
                if (File.Exists(FilePathAndName))
                {
                    page = Config.LoadPageFromString(File.ReadAllText(FilePathAndName));
                }
            }
            catch
            {
                return page;
            }
            return page;
        }
        
        public Boolean ConfigurationToUsrBin(String path)
        {
            // Runs first so that the version stored in the XML reflects the DLL found next to the
            // package.
            SetVersion();
            // The signature is computed from the folder before USR.BIN is rewritten.
            FolderSignature = LCD_545.Common.Shared.CreateFolderSignature(path);
            
            // The header is just the signature. The XML then follows on the next line, which
            // SplitDocument expects.
            String StringContent = String.Join(Environment.NewLine, FolderSignature, Config.ConfigurationToXML());

            String Filename = Path.Combine(GetTHMTInFolder(path), "USR.BIN");

            // Writes only over an existing USR.BIN. If the file is absent, nothing is written and
            // the result is false.
            if(File.Exists(Filename))
            {
                File.WriteAllText(Filename, StringContent);
                return true;
            }

            return false;
        }
        
        private void SetVersion()
        {
            if (Config != null && Config.GroupPages != null)
            {
                try
                {
                    // Uses TempWPKDirectory, not a path argument. An empty result keeps the
                    // version already in the configuration.
                    String Version = GetVersionOfDll(TempWPKDirectory);
                    if (Version != "")
                    {
                        Config.GroupPages.Version = Version;
                    }
                }
                catch(Exception Ex)
                {
                    Log.Exception(Ex);
                }
            }
        }

        /// <summary>
        /// Tries two sources in turn and returns "" if neither gives a string or anything throws.
        /// The first is LCD_545.Common.dll in path, read through a Constants type under either of
        /// two names. The second is LCD_Interface.dll in the parent folder, then the grandparent
        /// folder, read through nested types. Loading from bytes does not keep the DLL file locked.
        /// </summary>
        public String GetVersionOfDll(String path)
        {
            try
            {
                String LCD_CommonFile = Path.Combine(path, "LCD_545.Common.dll");
                if (File.Exists(LCD_CommonFile))
                {
                    System.Reflection.Assembly LoadedDLL = System.Reflection.Assembly.Load(File.ReadAllBytes(LCD_CommonFile));
                    Type type = LoadedDLL.GetType("LCDInTouch43.Common.Constants");
                    if (type == null)
                    {
                        type = LoadedDLL.GetType("LCD_545.Common.Constants");
                    }
                    if (type != null)
                    {
                        System.Reflection.FieldInfo info = type.GetField("INTOUCH43_VERSION");
                        if (info != null)
                        {
                            // The field is static, so no instance is passed. A non-string value
                            // fails the cast and ends in the catch.
                            return (String)info.GetValue(null);
                        }
                    }
                }

                // "..\" is resolved by GetFullPath, so Work\LCD_545 leads to
                // Work\LCD_Interface.dll. new Uri needs an absolute path; a relative one throws,
                // and the catch turns that into "".
                String LCD_InterfaceFile = Path.Combine(path + "\\..\\", "LCD_Interface.dll");
                LCD_InterfaceFile = Path.GetFullPath(new Uri(LCD_InterfaceFile).LocalPath);

                if (!File.Exists(LCD_InterfaceFile))
                {
                    // Falls back to two levels up, for example Work\LCD_Interface.dll becomes
                    // LCD_Interface.dll beside Work.
                    LCD_InterfaceFile = Path.Combine(path + "\\..\\..\\", "LCD_Interface.dll");
                    LCD_InterfaceFile = Path.GetFullPath(new Uri(LCD_InterfaceFile).LocalPath);
                }

                if (File.Exists(LCD_InterfaceFile))
                {
                    System.Reflection.Assembly LoadedDLL = System.Reflection.Assembly.Load(File.ReadAllBytes(LCD_InterfaceFile));
                    if (LoadedDLL != null) {
                        Type LCD_InterfaceLCDConstants = LoadedDLL.GetType("LCD.Common.LCDConstants");
                        if (LCD_InterfaceLCDConstants != null)
                        {
                            Type LCD_InterfaceDisplay = LCD_InterfaceLCDConstants.GetNestedType("Display");

                            if (LCD_InterfaceDisplay != null)
                            {
                                Type LCD_InterfaceModelVersion = LCD_InterfaceDisplay.GetNestedType("ModelVersion");
                                if (LCD_InterfaceModelVersion != null)
                                {
                                    System.Reflection.FieldInfo info = LCD_InterfaceModelVersion.GetField("INTOUCH_545_VERSION");
                                    if (info != null)
                                    {
                                        return (String)info.GetValue(null);
                                    }
                                }  
                            }
                            
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                Log.Exception(Ex);
            }

            return "";
        }

        /// <summary>
        /// Makes one column per public instance property, named after it and typed as string by
        /// default. Row values follow the same property order. An empty list gives a table with
        /// columns and no rows.
        /// </summary>
        public static System.Data.DataTable ToDataTable<T>(List<T> items)
        {
            System.Data.DataTable dataTable = new System.Data.DataTable(typeof(T).Name);
            //Get all the properties by using reflection   
            System.Reflection.PropertyInfo[] Props = typeof(T).GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);

            foreach (System.Reflection.PropertyInfo prop in Props)
            {
                //Setting column names as Property names  
                dataTable.Columns.Add(prop.Name);
            }

            foreach (T item in items)
            {
                object[] values = new object[Props.Length];
                for (int i = 0; i < Props.Length; i++)
                {
                    //inserting property values to datatable rows  
                    values[i] = Props[i].GetValue(item, null);
                }
                dataTable.Rows.Add(values);
            }
            return dataTable;
        }

        #endregion
        #region PrivateMethods
        private void SplitHeader(String header, out String signature, out String version)
        {
            String[] result = header.Split(new String[] { Environment.NewLine }, StringSplitOptions.None);

            signature = "";
            if (result.Length > 0)
            {
                signature = result[0];
            }

            version = "";
            if (result.Length > 1)
            {
                version = result[1];
            }
        }

        private void SplitDocument(String content, out String header, out String xml)
        {
            // Matches the declaration text exactly. If it is not found, the header is empty and
            // the whole content is treated as XML.
            String XMLKeyWord = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
            int XMLPosition = content.IndexOf(XMLKeyWord);
            if (XMLPosition < 0)
            {
                XMLPosition = 0;
            }
            header = content.Substring(0, XMLPosition);
            xml = content.Substring(XMLPosition);
        }

        #endregion
        #region Protected Methods

        /// <summary>
        /// Wraps text in EventArgs&lt;String&gt;. A null handler makes this a no-op.
        /// </summary>
        public virtual void OnEvent(EventHandler eventHandler, String text)
        {
             if (eventHandler != null)
             {
                 eventHandler(this, new EventArgs<String>(text));
             }
         }
        
        #endregion
    }
    #endregion

    /// <summary>
    /// Event arguments that carry a single value, as used by OnEvent.
    /// </summary>
    public class EventArgs<T> : EventArgs
    {
        public T value { get; set; }

        public EventArgs(T value)
        {
            this.value = value;
        }
        public EventArgs()
        {
        }
    }

    /// <summary>
    /// Three string slots. GetCarouselsFilenamesFromXML fills them with animation number, file name
    /// and time.
    /// </summary>
    public class Tuple
    {
        private string item1;
        private string item2;
        private string item3;

        public Tuple(string _item1, string _item2, string _item3)
        {
            item1 = _item1;
            item2 = _item2;
            item3 = _item3;
        }

        public string Item1 { get => item1; set => item1 = value; }
        public string Item2 { get => item2; set => item2 = value; }
        public string Item3 { get => item3; set => item3 = value; }
    }

    /// <summary>
    /// Name and value pair, built by GetCarouselFiles from a file name and a time.
    /// </summary>
    public class ItemValues
    {
        private string item1;
        private string item2;

        public ItemValues(string _item1, string _item2)
        {
            item1 = _item1;
            item2 = _item2;
        }
        public string name { get => item1; set => item1 = value; }
        public string value { get => item2; set => item2 = value; }
    }
}
