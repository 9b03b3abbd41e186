using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace SetupBundleUI
{
    /// <summary>
    /// Reads the BootstrapperApplicationData.xml that Burn writes beside the BA.
    /// </summary>
    public static class BootstrapperApplicationData
    {
        /// <summary>
        /// The namespace of SetupBundleBA.ManifestNamespace, the one Burn writes the file in.
        /// </summary>
        private const string ManifestNamespace = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";

        public class Bundle
        {
            internal Package[] Packages { get; set; }
        }

        /// <summary>
        /// A Package with Id and DisplayName for each WixPackageProperties element.
        /// </summary>
        public static Bundle ParseBundleFromXml(XPathNavigator root)
        {
            XmlNamespaceManager namespaceManager = new XmlNamespaceManager(root.NameTable);
            namespaceManager.AddNamespace("ba", ManifestNamespace);
            return new Bundle
            {
                Packages = root.Select("/ba:BootstrapperApplicationData/ba:WixPackageProperties", namespaceManager)
                    .Cast<XPathNavigator>()
                    .Select(node => new Package(node.GetAttribute("Package", string.Empty)) { DisplayName = node.GetAttribute("DisplayName", string.Empty) })
                    .ToArray()
            };
        }
    }
}
