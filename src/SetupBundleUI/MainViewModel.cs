/*
 * Holds the state behind a WiX bootstrapper setup UI: detection results, progress values,
 * messages, chosen folders and command-line flags. Most setters raise property-change
 * notifications so bound views refresh. The derived flags CanInstall, CanUninstall and CanAdvanced
 * are computed on each read from IsInstalled, DetectedScenario, LastResultCode, IsBusy and
 * changeableDataDir, so the setters of those inputs also announce the derived names. UpdateCommand
 * plans an UpdateReplace through the engine and switches to the progress tab. The error helpers
 * log to the engine, forward to an embedding parent when displayed embedded, and keep the first
 * error text. Setting SelectedTab to 8 reports a failure state through
 * SetupBundleBA.LogWebservice. GetCultures caches, in a static field, the cultures found in the
 * executable's resources.
 */
using RALDAVIK.Common;
using Microsoft.Tools.WindowsInstallerXml.UX;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace SetupBundleUI
{
    /// <summary>
    /// Only properties marked DataMember take part in data contract serialization; Message,
    /// MainProgressMessage, CurrentCulture, Packages, the Can* flags and UpdateCommand are left
    /// out.
    /// </summary>
    [DataContract()]
    public class MainViewModel : ViewModelBase
    {
        #region Fields
        private bool _BundleUpdateAvailable;
        private bool _HostProgramUpdateAvailable;
        private bool _HostProgramUpdateRequired;
        private bool _isInstalled;
        private bool _isCancelled;
        private bool _isBusy;
        private bool _changeableDataDir;
        private List<string> _Log = new List<string>();
        private string _message = string.Empty;
        private string _mainProgressMessage = string.Empty;
        private string _ErrorMessage = string.Empty;
        private string _LogFile = string.Empty;
        private string _SuccessFinishMessage;
        /// <summary>
        /// -1 means no apply result has been recorded yet; CanInstall needs -1 for an upgrade,
        /// while CanUninstall needs 0 for one.
        /// </summary>
        private int _LastResultCode = -1;
        private int _BundleCacheProgressBarValue;
        private int _PackageProgressPercentage;
        private int _BundleOverallPercentage;
        private int _SelectedTab;
        private long _BundleCacheProgressTotal;
        private long _BundleCacheProgressBytes;
        private IList<string> _FilesInUseItems = new List<string>();
        private OnFilesInUseClose _OnFilesInUseClose;
        private string _InstallDir = string.Empty;
        private string _DataDir = string.Empty;
        private bool _IsSilent;
        private bool _IsWait;
        private bool _IsEULA;
        /// <summary>
        /// Captured once, when the instance is created, as the two-letter ISO code of the creating
        /// thread's UI culture; later changes go through CurrentCulture.
        /// </summary>
        private string currentCulture = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
        private LaunchAction _launchAction;
        private ICommand updateCommand;
        private Scenario _DetectedScenario;
        private CurrentAction _CurrentAction;
        #endregion
        #region Constructors
        /// <summary>
        /// The bootstrapper is stored unchecked; UpdateCommand and Cancel dereference it directly,
        /// so they need a non-null value, while LogAndSendEmbeddedError tests for null first.
        /// </summary>
        public MainViewModel(BootstrapperApplication bootstrapper)
        {
            Bootstrapper = bootstrapper;
        }
        #endregion

        [DataMember()]
        public BootstrapperApplication Bootstrapper { get; private set; }
        internal List<Package> Packages { get; set; } = new List<Package>();
        #region Public Properties
        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this reads: not busy and either not installed,
        /// or installed with a major or minor upgrade detected and LastResultCode still -1.
        /// Example: IsInstalled true, MinorUpgrade and LastResultCode 0 gives false; IsInstalled
        /// false gives true whatever the scenario, unless busy.
        /// </summary>
        public bool CanInstall => (!this.IsInstalled || this.IsInstalled && (this.DetectedScenario == Scenario.MajorUpgrade || this.DetectedScenario == Scenario.MinorUpgrade) && this.LastResultCode == -1) && !this.IsBusy;
        [DataMember()]
        public bool BundleUpdateAvailable
        {
            get { return _BundleUpdateAvailable; }
            set
            {
                _BundleUpdateAvailable = value;
                OnPropertiesChanged(new string[] { nameof(BundleUpdateAvailable) });
            }
        }

        [DataMember()]
        public bool HostProgramUpdateAvailable
        {
            get { return _HostProgramUpdateAvailable; }
            set
            {
                _HostProgramUpdateAvailable = value;
                OnPropertiesChanged(new string[] { nameof(HostProgramUpdateAvailable) });
            }
        }

        [DataMember()]
        public bool HostProgramUpdateRequired
        {
            get { return _HostProgramUpdateRequired; }
            set
            {
                _HostProgramUpdateRequired = value;
                OnPropertiesChanged(new string[] { nameof(HostProgramUpdateRequired) });
            }
        }

        /// <summary>
        /// Advanced options are offered only for a fresh install (scenario Install or Undetected,
        /// nothing installed), when not busy and only when changeableDataDir has been set to true.
        /// </summary>
        public bool CanAdvanced => !this.IsInstalled && (this.DetectedScenario == Scenario.Install || this.DetectedScenario == Scenario.Undetected) && !this.IsBusy && changeableDataDir;
        /// <summary>
        /// True when not busy and either installed with scenario Install or Undetected, or
        /// installed during a major or minor upgrade once LastResultCode is 0. Example:
        /// MajorUpgrade, installed, LastResultCode -1 gives false, so uninstall waits until a
        /// result of 0 has been recorded.
        /// </summary>
        public bool CanUninstall => ((this.DetectedScenario == Scenario.Install || this.DetectedScenario == Scenario.Undetected) && this.IsInstalled || (this.DetectedScenario == Scenario.MajorUpgrade || this.DetectedScenario == Scenario.MinorUpgrade) && (this.IsInstalled && this.LastResultCode == 0)) && !this.IsBusy;
        [DataMember()]
        public int LastResultCode
        {
            get { return _LastResultCode; }
            set
            {
                _LastResultCode = value;
                // CanInstall and CanUninstall read LastResultCode, so their bindings are refreshed
                // here too.
                OnPropertiesChanged(new string[] { nameof(LastResultCode), nameof(CanInstall), nameof(CanUninstall) });
            }
        }
        [DataMember()]
        public bool IsInstalled
        {
            get { return _isInstalled; }
            set
            {
                _isInstalled = value;
                // All three derived flags depend on IsInstalled and are re-announced with it.
                OnPropertiesChanged(new string[] { nameof(IsInstalled), nameof(CanInstall), nameof(CanUninstall), nameof(CanAdvanced) });
            }
        }

        [DataMember()]
        public bool IsCancelled
        {
            get { return _isCancelled; }
            set
            {
                _isCancelled = value;
                OnPropertiesChanged(new string[] { nameof(IsCancelled) });
            }
        }

        [DataMember()]
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                // Setting IsBusy to true disables install, uninstall and advanced options in one
                // step through these notifications.
                OnPropertiesChanged(new string[] { nameof(IsBusy), nameof(CanInstall), nameof(CanUninstall), nameof(CanAdvanced) });
            }
        }
        [DataMember()]
        public bool changeableDataDir
        {
            get { return _changeableDataDir; }
            set
            {
                _changeableDataDir = value;
                // Only CanAdvanced depends on this flag, so it is the only derived name raised.
                OnPropertiesChanged(new string[] { nameof(changeableDataDir), nameof(CanAdvanced) });
            }
        }
        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                OnPropertiesChanged(new string[] { nameof(Message) });
            }
        }
        public string MainProgressMessage
        {
            get { return _mainProgressMessage; }
            set
            {
                _mainProgressMessage = value;
                OnPropertiesChanged(new string[] { nameof(MainProgressMessage) });
            }
        }
        [DataMember()]
        public string ErrorMessage
        {
            get { return _ErrorMessage; }
            set { _ErrorMessage = value; OnPropertiesChanged(new string[] { nameof(this.ErrorMessage) }); }
        }
        [DataMember()]
        public List<string> Log
        {
            get { return _Log; }
            set { _Log = value; OnPropertiesChanged(new string[] { nameof(Log) }); }
        }
        [DataMember()]
        public string LogFile
        {
            get { return _LogFile; }
            set { _LogFile = value; OnPropertiesChanged(new string[] { nameof(LogFile) }); }
        }
        [DataMember()]
        public string SuccessFinishMessage
        {
            get { return _SuccessFinishMessage; }
            set
            {
                _SuccessFinishMessage = value;
                OnPropertiesChanged(new string[] { nameof(SuccessFinishMessage) });
            }
        }

        [DataMember()]
        public int BundleCacheProgressBarValue
        {
            get { return _BundleCacheProgressBarValue; }
            set
            {
                _BundleCacheProgressBarValue = value;
                OnPropertiesChanged(new string[] { nameof(BundleCacheProgressBarValue) });
            }
        }

        [DataMember()]
        public int PackageProgressPercentage
        {
            get { return _PackageProgressPercentage; }
            set
            {
                _PackageProgressPercentage = value;
                OnPropertiesChanged(new string[] { nameof(PackageProgressPercentage) });
            }
        }
        [DataMember()]
        public int BundleOverallPercentage
        {
            get { return _BundleOverallPercentage; }
            set
            {
                _BundleOverallPercentage = value;
                OnPropertiesChanged(new string[] { nameof(BundleOverallPercentage) });
            }
        }
        [DataMember()]
        public int SelectedTab
        {
            get { return _SelectedTab; }
            set
            {
                _SelectedTab = value;
                OnPropertiesChanged(new string[] { nameof(SelectedTab) });
                // The check runs on every assignment, so setting 8 again while already on tab 8
                // reports the failure state once more; the notification is raised before the
                // report.
                if (_SelectedTab == 8)
                {
                    SetupBundleBA.LogWebservice(InstallationService.InstallState.FAILURE, this);
                }
            }
        }

        [DataMember()]
        public long BundleCacheProgressTotal
        {
            get { return _BundleCacheProgressTotal; }
            set
            {
                _BundleCacheProgressTotal = value;
                // BundleCacheProgessDisplay is derived from this value and is re-announced with
                // it.
                OnPropertiesChanged(new string[] { nameof(BundleCacheProgressTotal), nameof(BundleCacheProgessDisplay) });
            }
        }

        [DataMember()]
        public long BundleCacheProgressBytes
        {
            get { return _BundleCacheProgressBytes; }
            set
            {
                _BundleCacheProgressBytes = value;
                OnPropertiesChanged(new string[] { nameof(BundleCacheProgressBytes), nameof(BundleCacheProgessDisplay) });
            }
        }

        /// <summary>
        /// Empty while the total is zero or negative; otherwise the raw byte counts, for example
        /// bytes 512 and total 2048 give "512 / 2048".
        /// </summary>
        public string BundleCacheProgessDisplay => BundleCacheProgressTotal <= 0 ? "" : BundleCacheProgressBytes + " / " + BundleCacheProgressTotal;
        [DataMember()]
        public IList<string> FilesInUseItems
        {
            get { return _FilesInUseItems; }
            set { _FilesInUseItems = value; OnPropertiesChanged(new string[] { nameof(FilesInUseItems) }); }
        }
        [DataMember()]
        public OnFilesInUseClose OnFilesInUseClose
        {
            get { return _OnFilesInUseClose; }
            set { _OnFilesInUseClose = value; OnPropertiesChanged(new string[] { nameof(OnFilesInUseClose) }); }
        }
        [DataMember()]
        public string InstallDir
        {
            get { return _InstallDir; }
            set { _InstallDir = value; OnPropertiesChanged(new string[] { nameof(InstallDir) }); }
        }
        [DataMember()]
        public string DataDir
        {
            get { return _DataDir; }
            set { _DataDir = value; OnPropertiesChanged(new string[] { nameof(DataDir) }); }
        }
        /// <summary>
        /// IsSilent, IsWait, IsEULA and launchaction store their values without raising
        /// notifications, so a bound view does not see later changes to them.
        /// </summary>
        [DataMember()]
        public bool IsSilent
        {
            get { return _IsSilent; }
            set { _IsSilent = value; }
        }
        [DataMember()]
        public bool IsWait
        {
            get { return _IsWait; }
            set { _IsWait = value; }
        }
        [DataMember()]
        public bool IsEULA
        {
            get { return _IsEULA; }
            set { _IsEULA = value; }
        }
        [DataMember()]
        public LaunchAction launchaction
        {
            get { return _launchAction; }
            set { _launchAction = value; }
        }
        public ICommand UpdateCommand
        {
            get
            {
                // The RelayCommand is built on first read and reused, so every binding shares one
                // instance.
                if (updateCommand == null)
                {
                    updateCommand = new RelayCommand(
                        param =>
                        {
                            // Plans an UpdateReplace. The command is always executable, so
                            // availability must be controlled by the view, e.g. through
                            // BundleUpdateAvailable. The download shows on the progress page.
                            IsBusy = true;
                            // The chosen action is stored before planning so that it can be read
                            // from launchaction once planning has started.
                            launchaction = LaunchAction.UpdateReplace;
                            Bootstrapper.Engine.Plan(LaunchAction.UpdateReplace);
                            // Switching the tab after Plan is called leaves the progress page
                            // showing while the engine plans the update.
                            SelectedTab = 4;
                        },
                        param =>
                        {
                            return true;
                        });
                }
                return updateCommand;
            }
        }
        #endregion

        [DataMember()]
        public Scenario DetectedScenario
        {
            get { return _DetectedScenario; }
            set
            {
                _DetectedScenario = value;
                // Only the derived flags are announced here, not DetectedScenario itself.
                OnPropertiesChanged(new string[] { nameof(CanInstall), nameof(CanUninstall), nameof(CanAdvanced) });
            }
        }
        [DataMember()]
        public CurrentAction CurrentAction
        {
            get { return _CurrentAction; }
            set
            {
                _CurrentAction = value;
                OnPropertiesChanged(new string[] { nameof(CurrentAction) });
            }
        }
        public string CurrentCulture
        {
            get { return currentCulture; }
            set
            {
                currentCulture = value;
                // Raised through RaisePropertyChanged with a literal name, unlike the other
                // setters, which use OnPropertiesChanged with nameof.
                RaisePropertyChanged("CurrentCulture");
            }
        }

        #region Internal Methods
        internal void SetErrorMessage(string message)
        {
            // Only an empty message is replaced, so the first error is kept and later ones are
            // dropped. When ErrorMessage is null the comparison is false and nothing is assigned;
            // the cancel flag is set in every case.
            if (this.ErrorMessage?.Length == 0)
            {
                this.ErrorMessage = message;
            }
            this.IsCancelled = true;
        }
        internal void Cancel()
        {
            // Logs through the engine at standard level and then only raises IsCancelled; no
            // engine call to stop the operation is made here.
            Bootstrapper.Engine.Log(LogLevel.Standard, Properties.Resources.User_cancelled_installation_process);
            IsCancelled = true;
        }
        internal void LogAndSendEmbeddedError(int errorCode, Exception exception, int uiHint, bool setErrorMessage = true)
        {
            try
            {
                if (Bootstrapper != null)
                {
                    // The message and stack trace go into one error-level engine log entry, joined
                    // by a new line and a localized label.
                    Bootstrapper.Engine.Log(LogLevel.Error, exception.Message + Environment.NewLine + Properties.Resources.StackTrace + " " + exception.StackTrace);
                    // Forwarding with SendEmbeddedError happens only when the bundle runs in
                    // embedded display mode; otherwise the error stays in the log.
                    if (Bootstrapper.Command.Display == Display.Embedded)
                    {
                        Bootstrapper.Engine?.SendEmbeddedError(errorCode, exception.Message, uiHint);
                    }
                }
                // Callers pass false to log and forward an exception without changing ErrorMessage
                // or IsCancelled.
                if (setErrorMessage)
                {
                    SetErrorMessage(exception.Message);
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown while logging or forwarding, including a null exception
                // argument, is caught here and only its message is logged, so this method does not
                // throw to its caller.
                if (Bootstrapper != null)
                {
                    Bootstrapper.Engine.Log(LogLevel.Error, ex.Message);
                }
            }
        }
        /// <summary>
        /// Static, so the cached list is shared by all instances and built at most once unless a
        /// resource type is passed in.
        /// </summary>
        private static List<TranslatedCultureInfo> inExeAvailableCultures;
        /// <summary>
        /// Reads all available culture that may be set by user from executable
        /// resources
        /// </summary>
        /// <param name="resxType">Resource object type which cannot exists in
        /// executable (like Properties.Resources for singe exe application).
        /// This parameter is used for unit test of this function</param>
        /// <returns>Reads all cultures embedded in executable.</returns>
        public static List<TranslatedCultureInfo> GetCultures(Type resxType = null)
        {
            // Passing a resource type always rebuilds and overwrites the shared cache; with null
            // the list is built on the first call and returned unchanged afterwards.
            if (resxType != null || inExeAvailableCultures == null)
            {
                // http://stackoverflow.com/questions/897402/how-can-i-get-a-list-of-locales-from-net
                inExeAvailableCultures = ResourcesHelper.GetTranslatedInstalledCultures(resxType ?? typeof(Properties.Resources)).ToList();
                // Keeps only cultures whose two-letter name matches a member name of Languages;
                // Enum.IsDefined compares the string to member names case-sensitively, so "en"
                // matches only a member spelled exactly "en".
                inExeAvailableCultures = inExeAvailableCultures.Where(a => Enum.IsDefined(typeof(Languages), a.TwoLetterISOLanguageName)).ToList();
            }
            return inExeAvailableCultures;
        }
        #endregion

    }
}
