/*
 * Works out where the shop-data transfer program keeps its data and plugins. Fixed defaults sit
 * under the machine-wide CommonApplicationData folder. GetSetupConfig reads config.xml there,
 * takes the data folder from it or from the default, and fills the mutable path fields, which stay
 * empty strings until it runs. CreateXmlConfigIfNotExist writes a config that points at the
 * default folder. Install paths come from the 64-bit Program Files folder when one exists.
 */
using Microsoft.Tools.WindowsInstallerXml.UX;
using System;
using System.IO;
using System.Reflection;

namespace RALDAVIK.Common.Shop_Data_Transfer
{
    public static class Config
    {
        private static readonly string xmlConfigFile = "config.xml";

        /// <summary>
        /// Static initializers run in textual order, so this field and folderProductName must stay
        /// above the defaults built from them; a later assignment here does not change defaults
        /// already built.
        /// </summary>
        public static string folderCompanyName = "RALDAVIK";
        public static readonly string folderProductName = "Shop-Data Transfer";

        public static readonly string defaultGLOBAL_COMPANY_DATA_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), folderCompanyName);
        public static readonly string defaultGLOBAL_DATA_PATH = Path.Combine(defaultGLOBAL_COMPANY_DATA_PATH, folderProductName);

        public static readonly string defaultGLOBAL_LOG_FolderPATH = Path.Combine(defaultGLOBAL_DATA_PATH, "logs");
        /// <summary>
        /// The file name is the app domain's friendly name plus .log, e.g. Transfer.exe.log.
        /// </summary>
        public static readonly string defaultGLOBAL_LOG_FilePath = Path.Combine(defaultGLOBAL_LOG_FolderPATH, AppDomain.CurrentDomain.FriendlyName + ".log");

        public static string FullXmlConfigFilePath
        {
            get { return Path.Combine(defaultGLOBAL_DATA_PATH, xmlConfigFile); }
        }

        public static string GLOBAL_DATA_PATH = "";
        public static string GLOBAL_MAINDB_NAME = "main.db";
        public static string mainConfigDB
        {
            // This is rebuilt on each read from the current GLOBAL_DATA_PATH, so before
            // GetSetupConfig runs it yields just config.db, a path relative to the working
            // directory.
            get { return Path.Combine(GLOBAL_DATA_PATH, GLOBAL_CONFIGDB_NAME); }
        }
        public static string GLOBAL_MAINDB_PATH = "";

        public static string DOWNLOAD_PATH = "";
        public static string PLUGIN_INSTALL_PATH = "";
        public static string GLOBAL_SQLUPDATE_PATH = "";

        public static string PLUGIN_DATA_PATH = "";

        public static Platform platform
        {
            get
            {
                // ExpandEnvironmentVariables leaves an undefined token unchanged, and ProgramW6432
                // is defined only on 64-bit Windows, for 32- and 64-bit processes alike.
                string wfolder = Environment.ExpandEnvironmentVariables(@"%ProgramW6432%");

                if (wfolder.Length > 0 && wfolder != @"%ProgramW6432%")
                {
                    return Platform.x64;
                }
                else
                {
                    return Platform.x86;
                }
            }
        }

        public static string programFilesPath
        {
            get
            {
                if (platform == Platform.x64)
                {
                    // This is used rather than SpecialFolder.ProgramFiles because a 32-bit process
                    // gets the x86 folder from the latter.
                    return Path.Combine(Environment.ExpandEnvironmentVariables(@"%ProgramW6432%"));
                }
                else
                {
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
                }
            }
        }

        public static string GLOBAL_CONFIGDB_NAME = "config.db";


        public static bool GetSetupConfig()
        {
            try
            {
                XmlConfig xConfig = null;
                // If the file is missing, or deserializing it yields null, the data path falls
                // back to the default.
                if (File.Exists(FullXmlConfigFilePath))
                {
                    xConfig = XmlHelper.DeserialzeXML<XmlConfig>(FullXmlConfigFilePath);
                }
                // An empty or missing dataPath also means the default; Path.Combine with one
                // argument returns that argument unchanged.
                GLOBAL_DATA_PATH = (xConfig != null && xConfig.dataPath != null && xConfig.dataPath.Length > 0)
                                ? Path.Combine(xConfig.dataPath)
                                : defaultGLOBAL_DATA_PATH;

                // Every path below depends on GLOBAL_DATA_PATH having been set first.
                GLOBAL_MAINDB_PATH = Path.Combine(GLOBAL_DATA_PATH, GLOBAL_MAINDB_NAME);
                DOWNLOAD_PATH = Path.Combine(GLOBAL_DATA_PATH, "download");
                // On 64-bit Windows this gives C:\Program Files\RALDAVIK\Shop-Data
                // Transfer\plugins, kept apart from PLUGIN_DATA_PATH under the data folder.
                PLUGIN_INSTALL_PATH = Path.Combine(programFilesPath, folderCompanyName, folderProductName, "plugins");
                GLOBAL_SQLUPDATE_PATH = Path.Combine(programFilesPath, folderCompanyName, folderProductName, "update");

                PLUGIN_DATA_PATH = Path.Combine(GLOBAL_DATA_PATH, "plugins");
            }
            catch (Exception)
            {
                // Any exception, such as from unreadable XML, returns false; fields assigned
                // before it keep their new values.
                return false;
            }
            return true;
        }

        public static void CreateXmlConfigIfNotExist()
        {
            // An existing config file is never overwritten.
            if (!File.Exists(FullXmlConfigFilePath))
            {
                XmlConfig xConfig = new XmlConfig();
                xConfig.dataPath = defaultGLOBAL_DATA_PATH;
                XmlHelper.SerialzeXML<XmlConfig>(FullXmlConfigFilePath, xConfig);
            }
        }

        public static void CreatePluginDataPath(string pluginDataPath)
        {
            if (!Directory.Exists(pluginDataPath))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(pluginDataPath);
            }
        }
    }

    /// <summary>
    /// The static names are read once, at type initialization, from the entry assembly's company
    /// and product attributes.
    /// </summary>
    public class AppAttributes
    {
        private string versionField;
        private string productCodeField;

        public static readonly string companyName = System.Reflection.Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyCompanyAttribute>().Company;
        public static readonly string productName = System.Reflection.Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyProductAttribute>().Product;


        public string version
        {
            // This is read lazily from the ProductVersion of the entry assembly's file and cached
            // after the first non-null result.
            get { return this.versionField != null ? this.versionField : this.versionField = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetEntryAssembly().Location).ProductVersion; }
            private set { this.versionField = value; }
        }
        public string productCode
        {
            get { return this.productCodeField; }
            private set { this.productCodeField = value; }
        }
    }

    /// <summary>
    /// Holds the settings kept in config.xml; GetSetupConfig reads dataPath from it.
    /// </summary>
    public class XmlConfig
    {
        public string dataPath;
        public string lastBackupDir;
    }
}
