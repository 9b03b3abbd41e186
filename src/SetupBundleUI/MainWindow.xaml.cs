/*
 * Handles the setup window's button clicks. Each click either moves between tabs or passes the
 * chosen action to the bootstrapper engine through the view model. Install shows the licence page
 * once, then copies the chosen folders into engine variables before planning. Start marks the
 * model busy, plans the action and switches to the progress tab. While the model is busy, closing
 * the window only offers to cancel, and once the window is closed the model is flagged as
 * cancelled.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using RALDAVIK.Common.Shop_Data_Transfer;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;

namespace SetupBundleUI
{
    /// <summary>
    /// The setup window. Its pages are the tabs that MainViewModel.SelectedTab selects.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set the first time the licence is shown, so the second Install click goes on to install.
        /// </summary>
        private bool eulaShown;

        public MainWindow()
        {
            InitializeComponent();
            // Fills the language choices from the view model's static list.
            cboboxCulture.ItemsSource = MainViewModel.GetCultures();
        }

        private MainViewModel ViewModel
        {
            get { return (MainViewModel)DataContext; }
        }

        private void Install_Click(object sender, RoutedEventArgs e)
        {
            // The licence comes first, once; accepting it calls this again.
            if (ViewModel.IsEULA && !eulaShown)
            {
                eulaShown = true;
                // The licence page is the eula.html in a folder named after the current culture
                // next to the assembly, for example <assembly folder>\de\eula.html.
                eulaBrowser.Navigate(new Uri(Path.Combine(new RALDAVIK.Common.AssemblyInfo(GetType().Assembly).AssemblyDirectory, ViewModel.CurrentCulture, "eula.html")));
                ViewModel.SelectedTab = 5;
                return;
            }
            Engine engine = ViewModel.Bootstrapper.Engine;
            // A blank InstallDir leaves the engine's own value in place.
            if (!string.IsNullOrWhiteSpace(ViewModel.InstallDir)) engine.StringVariables["InstallDir"] = ViewModel.InstallDir;
            engine.StringVariables["ProductManufacturerFolder"] = Config.folderCompanyName;
            // The options page, where DataDir is changed, is offered only for a changeable data folder.
            if (ViewModel.changeableDataDir) engine.StringVariables["DataDir"] = ViewModel.DataDir;
            // Both minor and major upgrades are recorded as CurrentAction.MajorUpgrade.
            bool upgrade = ViewModel.DetectedScenario == Scenario.MajorUpgrade || ViewModel.DetectedScenario == Scenario.MinorUpgrade;
            Start(LaunchAction.Install, upgrade ? CurrentAction.MajorUpgrade : CurrentAction.Install, Properties.Resources.installed);
        }

        private void Repair_Click(object sender, RoutedEventArgs e)
        {
            Start(LaunchAction.Repair, CurrentAction.Repair, Properties.Resources.repaired);
        }

        private void Uninstall_Click(object sender, RoutedEventArgs e)
        {
            Start(LaunchAction.Uninstall, CurrentAction.Uninstall, Properties.Resources.uninstalled);
        }

        private void Start(LaunchAction action, CurrentAction currentAction, string progressText)
        {
            ViewModel.IsBusy = true;
            ViewModel.CurrentAction = currentAction;
            // IsBusy is already set before planning, so closing the window during the engine's
            // work is blocked.
            ViewModel.Bootstrapper.Engine.Plan(action);
            // Engine variables in the resource text are expanded first, then string.Format puts
            // progressText in place of {0}.
            progressInfo.Text = string.Format(ViewModel.Bootstrapper.Engine.FormatString(Properties.Resources.progressInfo), progressText);
            ViewModel.SelectedTab = 4;
        }

        private void Options_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.SelectedTab = 2;
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.SelectedTab = 0;
        }

        private void Continue_Click(object sender, RoutedEventArgs e)
        {
            // Goes to tab 3 only when the product can be uninstalled, otherwise back to the first
            // tab.
            ViewModel.SelectedTab = ViewModel.CanUninstall ? 3 : 0;
        }

        private void FilesInUseOK_Click(object sender, RoutedEventArgs e)
        {
            // Only a checked close option counts as close; unchecked or null counts as don't
            // close.
            ViewModel.OnFilesInUseClose = filesInUseRadioClose.IsChecked == true ? OnFilesInUseClose.filesInUseRadioClose : OnFilesInUseClose.filesInUseRadioDontClose;
        }

        private void FilesInUseRetry_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.OnFilesInUseClose = OnFilesInUseClose.retry;
        }

        private void FilesInUseCancel_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.OnFilesInUseClose = OnFilesInUseClose.cancel;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            AskCancel();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Asks whether to cancel while the progress callbacks wait; yes cancels the engine's work.
        /// </summary>
        private void AskCancel()
        {
            // IsWait stays true while the question is open and is cleared whatever the answer.
            ViewModel.IsWait = true;
            if (MessageBox.Show(this, Properties.Resources.cancelQuestion, Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                ViewModel.Cancel();
            }
            ViewModel.IsWait = false;
        }

        /// <summary>
        /// While the engine works the window stays open: closing only offers to cancel.
        /// </summary>
        public void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (ViewModel.IsBusy)
            {
                // Cancelling the close keeps the window open; a yes answer cancels the engine's
                // work, not the close.
                e.Cancel = true;
                AskCancel();
            }
        }

        /// <summary>
        /// Callbacks still under way return Cancel once the window is gone.
        /// </summary>
        public void MainWindow_Closed(object sender, EventArgs e)
        {
            ViewModel.IsCancelled = true;
        }
    }
}
