/*
 * Tests helpers the setup relies on: choosing a WCF binding from a URL's scheme, reading HRESULTs,
 * parsing the bundle's package list, probing a web address against a local HttpListener, and
 * finding an uninstall entry in the current user's registry.
 */
using Microsoft.Tools.WindowsInstallerXml.UX;
using Microsoft.Win32;
using RALDAVIK.Common;
using RALDAVIK.Common.Shop_Data_Transfer;
using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.Xml.XPath;
using Xunit;

namespace SetupBundleUI.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void GetChannelBindingFollowsTheScheme()
        {
            // http gives BasicHttpBinding, https gives BasicHttpsBinding and any other scheme
            // gives null; when a name is passed, the https binding's Scheme is https.
            Assert.IsType<BasicHttpBinding>(WSHelper.GetChannelBinding(new Uri("http://localhost/install_service.php")));
            Assert.IsType<BasicHttpsBinding>(WSHelper.GetChannelBinding(new Uri("https://localhost/install_service.php")));
            Assert.Null(WSHelper.GetChannelBinding(new Uri("ftp://localhost/install_service.php")));
            Assert.Equal(Uri.UriSchemeHttps, WSHelper.GetChannelBinding(new Uri("https://localhost/install_service.php"), "installService").Scheme);
        }

        [Fact]
        public void HresultSucceedsUnlessTheFailureBitIsSet()
        {
            Assert.True(Hresult.Succeeded(0));
            // Any value with the top bit clear succeeds, positive ones such as 3010 included;
            // 0x80070642 has the top bit set and so fails.
            Assert.True(Hresult.Succeeded(3010));
            Assert.False(Hresult.Succeeded(unchecked((int)0x80070642)));
        }

        [Fact]
        public void ParseBundleFromXmlReadsEachPackage()
        {
            // Only WixPackageProperties elements become packages, in document order; the bundle's
            // own properties element is not one of them.
            XDocument data = XDocument.Parse(
                "<BootstrapperApplicationData xmlns='http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData'>" +
                "<WixBundleProperties DisplayName='Setup' />" +
                "<WixPackageProperties Package='NetFx461Redist' DisplayName='.NET Framework 4.6.1' />" +
                "<WixPackageProperties Package='Setup_x64' DisplayName='Shop-Data Transfer' />" +
                "</BootstrapperApplicationData>");

            Package[] packages = BootstrapperApplicationData.ParseBundleFromXml(data.CreateNavigator()).Packages;

            Assert.Equal(new[] { "NetFx461Redist", "Setup_x64" }, Array.ConvertAll(packages, p => p.Id));
            Assert.Equal("Shop-Data Transfer", Array.Find(packages, p => p.Id == "Setup_x64").DisplayName);
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port, which is released again for the
            // caller to use.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void CheckWebsiteReturnsTheServersStatus()
        {
            string prefix = "http://127.0.0.1:" + FreePort() + "/";
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                Task server = Task.Run(() =>
                {
                    // The server answers exactly the two requests below, with 200 for the service
                    // path and 404 for anything else, then ends.
                    for (int i = 0; i < 2; i++)
                    {
                        HttpListenerContext context = listener.GetContext();
                        context.Response.StatusCode = context.Request.Url.AbsolutePath == "/install_service.php" ? 200 : 404;
                        context.Response.Close();
                    }
                });

                Assert.Equal(HttpStatusCode.OK, WebHelper.CheckWebsite(prefix + "install_service.php"));
                Assert.Equal(HttpStatusCode.NotFound, WebHelper.CheckWebsite(prefix + "missing.php"));
                // A server still waiting for a request after ten seconds fails the test instead of
                // hanging it.
                Assert.True(server.Wait(10000));
            }
            // With no listener on a fresh port, the check must report something other than OK.
            Assert.NotEqual(HttpStatusCode.OK, WebHelper.CheckWebsite("http://127.0.0.1:" + FreePort() + "/"));
        }

        [Fact]
        public void GetUninstallValueFindsTheEntryByDisplayNameAndPublisher()
        {
            // A new GUID in the key name keeps the entry apart from real entries and earlier runs;
            // HKCU is searched last, after both HKLM views.
            string key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\SetupBundleUI.Tests" + Guid.NewGuid().ToString("N");
            using (RegistryKey entry = Registry.CurrentUser.CreateSubKey(key))
            {
                entry.SetValue("DisplayName", "Shop-Data Transfer");
                entry.SetValue("Publisher", "RALDAVIK");
                entry.SetValue("BundleCachePath", @"C:\ProgramData\Package Cache\setup.exe");
            }
            try
            {
                Assert.Equal(@"C:\ProgramData\Package Cache\setup.exe", RegistryHelper.GetUninstallValue("Shop-Data Transfer", "RALDAVIK", "BundleCachePath"));
                // A matching display name with a different publisher finds nothing.
                Assert.Null(RegistryHelper.GetUninstallValue("Shop-Data Transfer", "Other", "BundleCachePath"));
            }
            finally
            {
                // Removed even when an assertion fails.
                Registry.CurrentUser.DeleteSubKeyTree(key);
            }
        }
    }
}
