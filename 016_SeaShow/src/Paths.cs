/*
 * Holds the file and folder names the application uses and builds full paths from them on every
 * read, with no caching. Most paths combine a name with BaseFolder, so data, config, log,
 * shortcut, export and custom image paths all follow it. Documentation, demo data, license and
 * processing-app paths instead combine with ExecFolder, the directory of the running assembly.
 * Changing a name or BaseFolder changes every later path that uses it. The static Paths field
 * holds the instance that other code reads, such as the wave exporter.
 */
using System;
using System.IO;
using System.Reflection;

namespace Calsatra.SeaShow.GUI
{
    /// <summary>
    /// Class to store directories and paths
    /// </summary>
	public class PathManager
	{
        /// <summary>
        /// These static names are shared by every instance and exposed through static properties,
        /// and the constructor does not reset them.
        /// </summary>
        static private string demoFolder = "DemoData";
        static private string _licenseFile = "licenses.txt";
        static private string docFolder = "Doc";
        static private string docFile = "index.mhtml";
        /// <summary>
        /// This is the shared instance read elsewhere, for example in WaveExporter's constructor,
        /// and it stays null until some code assigns it.
        /// </summary>
        static public PathManager Paths;

        /// <summary>
        /// Only baseFolder comes from the caller, and every other instance name gets a fixed
        /// default here that callers can overwrite through the setters.
        /// </summary>
        public PathManager(string baseFolder)
        {
            BaseFolder = baseFolder;
            ExportFolder = "Export";
            CustomFolder = "Custom";
            DataFilePrefix = "data_";
            RawDataFileExt = ".wpr";
            ProcDataFileExt = ".wpb";
            WaveProcessingApp = "SSProcessor.exe";
            ConfigFile = "config.cfg";
            LogFile = "system.log";
            ExportFileBase = "export";
            SingleExportFileBase = "single";
            SensorExt = ".sen";
            ProfileExt = ".c";
            WaveExt = ".wap";
            Log4NetConfigFile = "log4net.cfg.xml";
            ShortcutFile = "SeaState.lnk";
            DemoFile = "data_0000.wpr";
            TopImageFile = "Top_element.png";
            TopWrapImageFile = "Top_element_step.png";
            LeftLogoImageFile = "Right_Logo_White.png";
        }
        public string BaseFolder { get; set; }
        /// <summary>
        /// This is the location of the executing assembly, so paths built on it follow the
        /// installed binaries rather than BaseFolder.
        /// </summary>
        public static string ExecFolder
        {
            get
            {
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); 
            }
        }

        public string ExportFolder { get; set;  }
        public string ExportFolderPath { 
            get 
            { 
                return Path.Combine(BaseFolder, ExportFolder); 
            } 
        }
        //Custom
        public string CustomFolder { get; set; }
        public string CustomFolderFolderPath {
            get
            {
                return Path.Combine(BaseFolder, CustomFolder);
            }
        }
       

        public string DataFilePrefix { get; set; }
        public string RawDataFileExt { get; set; }
        public string ProcDataFileExt { get; set; }
        /// <summary>
        /// This is the search pattern for raw data files, which with the defaults is data_*.wpr, a
        /// pattern the default DemoFile data_0000.wpr also matches.
        /// </summary>
        public string RawDataFileMatch { get
        {
            return DataFilePrefix + "*" + RawDataFileExt;
        } }

        public string WaveProcessingApp { get; set; }
        /// <summary>
        /// This resolves against ExecFolder and not BaseFolder, so the processor is looked for
        /// beside the executable.
        /// </summary>
        public string WaveProcessingAppPath
        {
            get
            {
                return Path.Combine(ExecFolder, WaveProcessingApp);
            }
        }


        public string Log4NetConfigFile { get; set; }
        public string ShortcutFile { get; set; }
        public string ShortcutFilePath
        {
            get
            {
                return Path.Combine(BaseFolder, ShortcutFile);
            }
        }
   

        public string ConfigFile { get; set; }
        public string ConfigFilePath { get { return Path.Combine(BaseFolder, ConfigFile); } }
        public string LogFile { get; set; }
        public string LogFilePath
        {
            get { return Path.Combine(BaseFolder, LogFile); }
        }

        /// <summary>
        /// The static setter changes the folder for every PathManager, because DocFolderPath reads
        /// it on each access.
        /// </summary>
        public static string DocFolder { get { return docFolder; } set {docFolder=value; } }
        public static string DocFolderPath
        {
            get
            {
                return System.IO.Path.Combine(ExecFolder, DocFolder); 
            }
        }

        public static string DocFile { get { return docFile; } set { docFile = value; } }

        /// <summary>
        /// With the defaults this gives ExecFolder\Doc\index.mhtml.
        /// </summary>
        public static string DocFilePath
        {
            get
            {
                return System.IO.Path.Combine(DocFolderPath, DocFile); 
            }
        }
        
        public static string DemoFolder { get { return demoFolder; } set { demoFolder = value; } }
        public static string DemoFolderPath
        {
            get
            {
                return Path.Combine(ExecFolder, DemoFolder);
            }
        }
        public string DemoFile { get; set; }
        /// <summary>
        /// This mixes state: DemoFile is per instance, but its folder comes from the static
        /// DemoFolderPath under ExecFolder.
        /// </summary>
        public string DemoFilePath
        {
            get
            {
                return Path.Combine(DemoFolderPath, DemoFile);
            }
        }

        public static string LicenseFile { get { return _licenseFile; } set { _licenseFile= value; } }
        public static string LicenseFilePath
        {
            get { return Path.Combine(ExecFolder, LicenseFile); }
        }

        public string ExportFileBase { get; set; }
        public string SingleExportFileBase { get; set; }
        public string SensorExt { get; set; }
        public string ProfileExt { get; set; }
        public string WaveExt { get; set; }

        public string SensorExportPath
        {
            get
            {
                // The three-part Combine gives BaseFolder\Export\export.sen with the defaults.
                return System.IO.Path.Combine(BaseFolder, ExportFolder, ExportFileBase + SensorExt);
            }
        }


        public string ProfileExportPath(int cell)
        {
            // The cell number is zero-padded to at least two digits, so cell 3 gives export.c03,
            // cell 12 gives export.c12, and cell 123 gives export.c123.
            return System.IO.Path.Combine(BaseFolder, ExportFolder, string.Format("{0}{1}{2:00}", ExportFileBase, ProfileExt, cell)); 
        }

        public string WaveExportPath
        {
            get
            {
                // With the defaults this gives BaseFolder\Export\export.wap, which is the path
                // WaveExporter writes to.
                return Path.Combine(BaseFolder, ExportFolder, ExportFileBase + WaveExt);
            }
        }

        /// <summary>
        /// Single value export files.
        /// </summary>
        /// <param name="exportPath"></param>
        public string SingleExportPath(string exportPath)
        {
            // The directory and extension of exportPath are kept and only the name is swapped, so
            // Export\export.wap becomes Export\single.wap. A bare name such as export.wap has an
            // empty directory and yields just single.wap.
            return Path.Combine(Path.GetDirectoryName(exportPath), SingleExportFileBase + Path.GetExtension(exportPath));
        }
        public string TopImageFile { get; set; }
        public string TopImagePath
        {
            get
            {
                // Custom images are read from BaseFolder\Custom, the same folder that
                // CustomFolderFolderPath returns.
                return Path.Combine(BaseFolder, CustomFolder, TopImageFile);
            }
        }

        public string TopWrapImageFile { get; set; }
        public string TopWrapImagePath
        {
            get
            {
                return Path.Combine(BaseFolder, CustomFolder, TopWrapImageFile);
            }
        }

        public string LeftLogoImageFile { get; set; }
        public string LeftLogoImagePath
        {
            get
            {
                return Path.Combine(BaseFolder, CustomFolder, LeftLogoImageFile);
            }
        }

        public string ExportImagePath(string fileNameBase, int index)
        {
            return Path.Combine(BaseFolder, ExportFolder, string.Format("{0}.png", fileNameBase, index));
        }
    }
}
