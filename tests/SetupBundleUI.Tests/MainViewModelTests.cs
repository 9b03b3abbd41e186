/*
 * Checks how MainViewModel's CanInstall, CanUninstall and CanAdvanced follow the detected
 * scenario, install state, last result and busy flag. Also checks that the first error is kept and
 * which change notifications each state change raises. The assembly attribute turns off parallel
 * runs for every test class in the assembly, since several classes share global state such as
 * cultures, the registry and config.xml.
 */
using System.Collections.Generic;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SetupBundleUI.Tests
{
    public class MainViewModelTests
    {
        /// <summary>
        /// Builds a model without a bootstrapper; a LastResultCode of -1 is an action that has not
        /// run yet, and 0 is one that succeeded.
        /// </summary>
        private static MainViewModel Model(Scenario scenario, bool installed, int resultCode = -1, bool busy = false, bool changeableDataDir = false)
        {
            return new MainViewModel(null) { DetectedScenario = scenario, IsInstalled = installed, LastResultCode = resultCode, IsBusy = busy, changeableDataDir = changeableDataDir };
        }

        [Fact]
        public void CanInstallWhenNothingIsInstalledOrAnUpgradeHasNotRunYet()
        {
            Assert.True(Model(Scenario.Undetected, false).CanInstall);
            Assert.False(Model(Scenario.Undetected, false, busy: true).CanInstall);
            Assert.False(Model(Scenario.Install, true).CanInstall);
            Assert.True(Model(Scenario.MinorUpgrade, true).CanInstall);
            // A major upgrade that already returned 0 offers no second install.
            Assert.False(Model(Scenario.MajorUpgrade, true, 0).CanInstall);
        }

        [Fact]
        public void CanUninstallWhenInstalledOrAfterASuccessfulUpgrade()
        {
            Assert.True(Model(Scenario.Undetected, true).CanUninstall);
            Assert.False(Model(Scenario.Install, false).CanUninstall);
            Assert.False(Model(Scenario.Install, true, busy: true).CanUninstall);
            // An upgrade counts as installed for uninstalling only after it has succeeded, and a
            // downgrade does not count even then.
            Assert.False(Model(Scenario.MajorUpgrade, true).CanUninstall);
            Assert.True(Model(Scenario.MajorUpgrade, true, 0).CanUninstall);
            Assert.False(Model(Scenario.Downgrade, true, 0).CanUninstall);
        }

        [Fact]
        public void CanAdvancedOnlyForAFreshInstallWithAChangeableDataFolder()
        {
            Assert.True(Model(Scenario.Undetected, false, changeableDataDir: true).CanAdvanced);
            Assert.False(Model(Scenario.Undetected, false).CanAdvanced);
            Assert.False(Model(Scenario.Install, true, changeableDataDir: true).CanAdvanced);
            // A detected upgrade rules out the options page even when nothing is installed.
            Assert.False(Model(Scenario.MajorUpgrade, false, changeableDataDir: true).CanAdvanced);
            Assert.False(Model(Scenario.Install, false, busy: true, changeableDataDir: true).CanAdvanced);
        }

        [Fact]
        public void SetErrorMessageKeepsTheFirstErrorAndCancels()
        {
            MainViewModel model = new MainViewModel(null);
            model.SetErrorMessage("first");
            model.SetErrorMessage("second");
            Assert.Equal("first", model.ErrorMessage);
            // Recording an error also marks the model as cancelled.
            Assert.True(model.IsCancelled);
        }

        [Fact]
        public void StateChangesRaiseTheCanProperties()
        {
            MainViewModel model = new MainViewModel(null);
            List<string> raised = new List<string>();
            model.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);
            string[] can = { nameof(MainViewModel.CanInstall), nameof(MainViewModel.CanUninstall), nameof(MainViewModel.CanAdvanced) };

            model.IsInstalled = true;
            // Subset passes when every name in the second set was raised; other names, such as the
            // changed property's own, may be raised too.
            Assert.Subset(new HashSet<string>(raised), new HashSet<string>(can));
            raised.Clear();
            model.IsBusy = true;
            Assert.Subset(new HashSet<string>(raised), new HashSet<string>(can));
            raised.Clear();
            model.DetectedScenario = Scenario.MajorUpgrade;
            // DetectedScenario is held to a stricter rule: exactly these three notifications, once
            // each, in this order.
            Assert.Equal(can, raised);
            raised.Clear();
            model.LastResultCode = 0;
            Assert.Subset(new HashSet<string>(raised), new HashSet<string>(new[] { nameof(MainViewModel.CanInstall), nameof(MainViewModel.CanUninstall) }));
        }
    }
}
