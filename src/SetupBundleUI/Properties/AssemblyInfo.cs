using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using SetupBundleUI;

// Burn's managed host loads the class named here; company, product and the neutral
// resources language come from the project file.
[assembly: BootstrapperApplication(typeof(SetupBundleBA))]
