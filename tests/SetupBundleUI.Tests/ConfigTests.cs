/*
 * Tests how Config finds its data folder: the defaults when there is no config.xml, the dataPath
 * read from one, and that creating the file leaves an existing one alone. xUnit builds a new
 * instance for each test, so the constructor and Dispose run around every test.
 */
using RALDAVIK.Common;
using RALDAVIK.Common.Shop_Data_Transfer;
using System;
using System.IO;
using Xunit;

namespace SetupBundleUI.Tests
{
    /// <summary>
    /// Config reads and writes the real config.xml in the common application data folder
    /// (/usr/share under Mono); each test removes what it made there.
    /// </summary>
    public class ConfigTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so these record the state before the
        /// test touches anything.
        /// </summary>
        private readonly bool companyFolderExisted = Directory.Exists(Config.defaultGLOBAL_COMPANY_DATA_PATH);
        private readonly bool configExisted = File.Exists(Config.FullXmlConfigFilePath);

        public ConfigTests()
        {
            // A config.xml from elsewhere would change the results, and Dispose would delete it.
            Assert.False(configExisted, "a config.xml that is not the test's own is in the way");
            Directory.CreateDirectory(Config.defaultGLOBAL_DATA_PATH);
        }

        public void Dispose()
        {
            File.Delete(Config.FullXmlConfigFilePath);
            // The company folder is removed, with all its contents, only when the test created it.
            if (!companyFolderExisted)
            {
                Directory.Delete(Config.defaultGLOBAL_COMPANY_DATA_PATH, true);
            }
        }

        [Fact]
        public void GetSetupConfigWithoutConfigXmlUsesTheDefaultFolder()
        {
            Assert.True(Config.GetSetupConfig());
            Assert.Equal(Config.defaultGLOBAL_DATA_PATH, Config.GLOBAL_DATA_PATH);
            Assert.Equal(Path.Combine(Config.defaultGLOBAL_DATA_PATH, "main.db"), Config.GLOBAL_MAINDB_PATH);
            Assert.Equal(Path.Combine(Config.defaultGLOBAL_DATA_PATH, "config.db"), Config.mainConfigDB);
        }

        [Fact]
        public void GetSetupConfigTakesTheDataPathOfConfigXml()
        {
            string dataPath = Path.Combine(Path.GetTempPath(), "SetupBundleUI.Tests");
            // The smallest file the tests use: an XmlConfig root holding only dataPath; the
            // download and plugins paths are expected under it.
            File.WriteAllText(Config.FullXmlConfigFilePath, "<XmlConfig><dataPath>" + dataPath + "</dataPath></XmlConfig>");

            Assert.True(Config.GetSetupConfig());
            Assert.Equal(dataPath, Config.GLOBAL_DATA_PATH);
            Assert.Equal(Path.Combine(dataPath, "download"), Config.DOWNLOAD_PATH);
            Assert.Equal(Path.Combine(dataPath, "plugins"), Config.PLUGIN_DATA_PATH);
        }

        [Fact]
        public void CreateXmlConfigIfNotExistWritesTheDefaultsOnce()
        {
            Config.CreateXmlConfigIfNotExist();
            Assert.Equal(Config.defaultGLOBAL_DATA_PATH, XmlHelper.DeserialzeXML<XmlConfig>(Config.FullXmlConfigFilePath).dataPath);

            // Replacing the written defaults with a marker shows that the second call does not
            // rewrite an existing file.
            File.WriteAllText(Config.FullXmlConfigFilePath, "<XmlConfig><dataPath>kept</dataPath></XmlConfig>");
            Config.CreateXmlConfigIfNotExist();
            Assert.Equal("kept", XmlHelper.DeserialzeXML<XmlConfig>(Config.FullXmlConfigFilePath).dataPath);
        }
    }
}
