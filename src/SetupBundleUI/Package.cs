/*
 * Holds one bootstrapper package's identifier, display name, current state and requested state;
 * the constructor sets only the identifier.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace SetupBundleUI {
    class Package {
        public Package(string packageId) {
            this.Id = packageId;
       }

        public string Id { get; set; }
        public string DisplayName { get; set; }
        public PackageState State { get; set; }
        public RequestState RequestState { get; set; }

    }
}
