/*
 * Runs a custom bootstrapper user interface on top of the WiX bootstrapper engine: it reads bundle
 * variables, checks update feeds and system requirements, then drives the engine's Detect, Plan
 * and Apply phases. Run works on the dispatcher thread and blocks until the engine's
 * OnDetectComplete callback sets a volatile flag. After that it either shows a WPF window or plans
 * the requested action silently, and it pumps the dispatcher until a window close or
 * OnApplyComplete shuts it down. The engine callbacks write progress, messages, errors and the tab
 * to show into a shared MainViewModel. A static lock makes OnPlanComplete and OnExecuteProgress
 * run one at a time. A named mutex guards against a second running instance, and a web service
 * receives BEGIN, SUCCESS and FAILURE reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Runtime;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

using System.Collections.Concurrent;
using System.ComponentModel;
using System.Globalization;

using System.Net;
using System.Net.Sockets;

using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using ErrorEventArgs = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs;

namespace SetupBundleUI
{
    /// <summary>
    /// Engine callbacks come in two forms: overridden On* methods, and handlers attached to events
    /// in Run. Both forms share _ViewModel, which must exist before Detect starts, and _window,
    /// which exists only after CreateWindow.
    /// </summary>
    public class SetupBundleBA : BootstrapperApplication, IDisposable
    {
        private MainViewModel _ViewModel;
        private MainWindow _window;
        
        /// <summary>
        /// Captured in Run from the thread that runs the bootstrapper, so that handlers running on
        /// engine threads can end Dispatcher.Run by calling InvokeShutdown.
        /// </summary>
        public static Dispatcher _BootstrapperDispatcher { get; private set; }

        /// <summary>
        /// The installation report endpoint used by LogWebservice. Its scheme decides whether SSL
        /// certificate authentication is set on the client.
        /// </summary>
        private static readonly Uri WebserviceUri = new Uri("https://softws.example/install_service.php");
        private string productname { get; set; }
        /// <summary>
        /// The setter also copies the value into the static ProductName, because the static
        /// LogWebservice has no instance to read it from.
        /// </summary>
        private string _productName {
            get { return this.productname; }
            set { this.productname = value; SetupBundleBA.ProductName = productname; }
         }

        /// <summary>
        /// Static copy of the bundle name, read by LogWebservice. It stays null until Run assigns
        /// _productName.
        /// </summary>
        private static string ProductName;

        private Version bundleVersion { get; set; }
        /// <summary>
        /// Like _productName, the setter mirrors the value into the static BundleVersion.
        /// LogWebservice calls ToString on that static, so it needs Run to set it first.
        /// </summary>
        private Version _bundleVersion { 
        	get { return this.bundleVersion; }
        	set { this.bundleVersion = value; SetupBundleBA.BundleVersion = bundleVersion;}
        }

        private static Version BundleVersion;
        
        /// <summary>
        /// Describes the running assembly. Run uses its NeutralResourcesLanguage for the culture
        /// fallback and its AssemblyDirectory to look for the localized EULA file.
        /// </summary>
        private RALDAVIK.Common.AssemblyInfo thisAssemblyInfo = new RALDAVIK.Common.AssemblyInfo(System.Reflection.Assembly.GetExecutingAssembly());
        
        private string _manufacturer;
        
        private string _taskName;


        /// <summary>
        /// Written by OnDetectComplete on an engine thread and polled by Run's wait loop on another
        /// thread; volatile makes the write visible to that loop.
        /// </summary>
        private volatile bool _detectCompleted = false;
        /// <summary>
        /// Window handle passed to Engine.Apply and to LogAndSendEmbeddedError. It stays
        /// IntPtr.Zero until CreateWindow runs.
        /// </summary>
        private IntPtr _hwndParent = IntPtr.Zero;

        #region Update
        private class Update
        {
        	public long Size { get; set; }
            public string Url { get; set; }
            public Version Version { get; set; }
        }
        
        /// <summary>
        /// Update-check states. OnDetectUpdateBegin, OnDetectUpdate, OnDetectUpdateComplete and
        /// OnDetectComplete move between them. Failed is terminal and stops any further check in
        /// this run.
        /// </summary>
        public enum UpdateState
        {
            Unknown, Initializing, Checking, Current, Available, Failed
        }

        /// <summary>
        /// Newest host program version found in the Host_UpdateFeed feed, or null. Pre_Install
        /// compares it with ParentProductVersion to decide whether to request a host update.
        /// </summary>
        private Version hostProgrammUpdateVersion;

        /// <summary>
        /// Starts as Initializing. OnDetectComplete turns it into Current only if no update
        /// callback has changed it before then.
        /// </summary>
        private UpdateState _updateState = UpdateState.Initializing; 

        private string _UpdateLocation = "";

        #endregion Update

        #region Variables

        /// <summary>
        /// Selects which engine variable table SetVariable writes to: StringVariables,
        /// NumericVariables or VersionVariables.
        /// </summary>
        public enum VariableTyp
        {
            String,
            Numeric,
            Version
        }

        //CommandLineArgs
        private string[] commandLineArgs;

        #endregion Variables
        /// <summary>
        /// Created and owned by IsSingleInstance. Disposed in Dispose, or earlier by
        /// OnExecuteProgress during an UpdateReplace launch.
        /// </summary>
        private System.Threading.Mutex mutex;

        /// <summary>
        /// Counts how often OnResolveSource redirected WixAttachedContainer to the original source.
        /// Redirection happens only while this is 0, so the Retry loop runs at most once.
        /// </summary>
        private int attachedContainerRetries;
		
		#region Utility_functions
        public void SendExceptionToWS(Exception ex)
        {
        }
        #endregion Utility_functions

        #region BootstrapperBA Interface
        /// <summary>
        /// The bootstrapper entry point. It configures culture and variables, runs detection and
        /// waits for it, checks prerequisites, then either shows the UI or plans silently, and
        /// finally quits the engine with the view model's result code. Any exception is reported to
        /// the web service and the log, and the exception's HResult becomes the exit code.
        /// </summary>
        protected override void Run() {
            _BootstrapperDispatcher = Dispatcher.CurrentDispatcher;
            this._ViewModel = new MainViewModel(this);
            try
            {

                // When neither the UI culture nor its parent culture is among the available
                // cultures, the code switches to the culture whose two-letter code matches the
                // assembly's neutral resources language. If no such culture exists, nothing
                // changes.
                if (!MainViewModel.GetCultures(null).Contains<CultureInfo>(System.Threading.Thread.CurrentThread.CurrentUICulture) && !MainViewModel.GetCultures(null).Contains<CultureInfo>(System.Threading.Thread.CurrentThread.CurrentUICulture.Parent))
                {
                    var neutralCulture = MainViewModel.GetCultures(null).Find(a => a.TwoLetterISOLanguageName == thisAssemblyInfo.NeutralResourcesLanguage);
					if (neutralCulture != null) RALDAVIK.Common.SystemHelper.SetCulture(neutralCulture);
                }

                Engine.Log(LogLevel.Verbose, "Launching BA");

                //Neue Versionen Prüfen
                this.DetectUpdateBegin += new EventHandler<DetectUpdateBeginEventArgs>(this.OnDetectUpdateBegin);
                // These handlers must be attached before Engine.Detect below, because the engine
                // raises the update-detection and plan events during the phases that Detect and
                // Plan start.
                this.DetectUpdate += new EventHandler<DetectUpdateEventArgs>(this.OnDetectUpdate);
                this.DetectUpdateComplete += new EventHandler<DetectUpdateCompleteEventArgs>(this.OnDetectUpdateComplete);
                this.PlanPackageBegin += new EventHandler<PlanPackageBeginEventArgs>(this.OnPlanPackageBegin);
                this.PlanPackageComplete += new EventHandler<PlanPackageCompleteEventArgs>(this.OnPlanPackageComplete);
                this.Error += new EventHandler<ErrorEventArgs>(this.SetupBundleBA_Error);
                //end Neue Versionen
                this._updateState = UpdateState.Initializing;

                // Version's constructor throws on a malformed WixBundleVersion. The outer catch
                // then reports FAILURE and quits with the exception's HResult.
                this._bundleVersion = new Version(Engine.FormatString("[WixBundleVersion]"));
                this._productName = Engine.FormatString("[WixBundleName]");
                this._manufacturer = Engine.FormatString("[WixBundleManufacturer]");

                _ViewModel.LogFile = this.Engine.FormatString("[WixBundleLog]");

                this._taskName = this._productName + " AutoStart_If_On";

                // Sent before anything else is read, so the report uses the product name and
                // version that were just stored in the statics.
                LogWebservice(SetupBundleUI.InstallationService.InstallState.BEGIN);

                // The EULA counts as present only if a file named eula.html exists in a subfolder
                // named after the current culture, next to the assembly.
                _ViewModel.IsEULA = (File.Exists(Path.Combine(thisAssemblyInfo.AssemblyDirectory, _ViewModel.CurrentCulture, "eula.html")));

                string changeableDataDir, productManufacturerFolder, pluginInstallDir;
                GetVariable("ChangeableDataDir", out changeableDataDir);
                // Only the exact string "1" turns the changeable data directory on. A missing
                // variable or any other value turns it off.
                _ViewModel.changeableDataDir = changeableDataDir != null && changeableDataDir == "1";

                // Loads the setup configuration first, because the folder name override and the
                // path values read below come from that configuration.
                RALDAVIK.Common.Shop_Data_Transfer.Config.GetSetupConfig();

                GetVariable("ProductManufacturerFolder", out productManufacturerFolder);
                // A non-blank ProductManufacturerFolder variable replaces the configured company
                // folder. The silent path later writes this folder back into the engine.
                if (!string.IsNullOrWhiteSpace(productManufacturerFolder)) RALDAVIK.Common.Shop_Data_Transfer.Config.folderCompanyName = productManufacturerFolder;

                GetVariable("PluginInstallDir", out pluginInstallDir);
                // Builds the install directory. With PluginInstallDir "X" it is
                // programFilesPath\companyFolder\folderProductName\X; without one it is
                // programFilesPath\companyFolder\<bundle name>.
                _ViewModel.InstallDir = Path.Combine(RALDAVIK.Common.Shop_Data_Transfer.Config.programFilesPath, RALDAVIK.Common.Shop_Data_Transfer.Config.folderCompanyName);
                if (!string.IsNullOrWhiteSpace(pluginInstallDir)) _ViewModel.InstallDir = Path.Combine(_ViewModel.InstallDir, RALDAVIK.Common.Shop_Data_Transfer.Config.folderProductName, pluginInstallDir);
                else _ViewModel.InstallDir = Path.Combine(_ViewModel.InstallDir, Engine.FormatString("[WixBundleName]"));

                _ViewModel.DataDir = RALDAVIK.Common.Shop_Data_Transfer.Config.GLOBAL_DATA_PATH;

                #region CheckUpdateAvailable
                string Host_UpdateFeed;
                GetVariable("Host_UpdateFeed", out Host_UpdateFeed);
                // Without a feed the version stays null, and SetVariable ignores null, so
                // HostProgram_UpdateVersion is then left unset in the engine.
                this.hostProgrammUpdateVersion = (Host_UpdateFeed == null) ? null : this.GetNewestUpdateVersion(Host_UpdateFeed);
                SetVariable("HostProgram_UpdateVersion", this.hostProgrammUpdateVersion, VariableTyp.Version);

                string pluginUpdateVarNames;
                GetVariable("PluginUpdateVarNames", out pluginUpdateVarNames);
                // PluginUpdateVarNames is a semicolon-separated list. For example, "A;B" makes the
                // code read Plg_A_UpdateFeed and Plg_A_ProductVersion, then the same pair for B.
                if (pluginUpdateVarNames != null)
                {
                    foreach (string pluginVarName in pluginUpdateVarNames.Split(';'))
                    {
                        string Plg_UpdateFeed;
                        GetVariable(string.Format("Plg_{0}_UpdateFeed", pluginVarName), out Plg_UpdateFeed);
                        Version Plg_ProductVersion;
                        GetVariable(string.Format("Plg_{0}_ProductVersion", pluginVarName), out Plg_ProductVersion);
                        if (Plg_ProductVersion != null && Plg_ProductVersion > new Version("0.0.0.0"))
                        {
                            Version pluginUpdateVersion = (Plg_UpdateFeed == null) ? null : this.GetNewestUpdateVersion(Plg_UpdateFeed);
                            SetVariable(string.Format("Plg_{0}_UpdateVersion", pluginVarName), pluginUpdateVersion, VariableTyp.Version);
                        }
                    }
                    // Unlike the loop above, this one runs for every listed name, installed or
                    // not, and stores the name itself as Plg_<name>_PlgID.
                    foreach (string pluginVarName in pluginUpdateVarNames.Split(';'))
                    {
                        SetVariable(string.Format("Plg_{0}_PlgID", pluginVarName), pluginVarName, VariableTyp.String);
                    }
                }
                #endregion CheckUpdateAvailable



                #region CLIAgruments
                commandLineArgs = Environment.GetCommandLineArgs();
                // Takes the first command-line argument that starts with "startplg". The
                // null-conditional below makes the comparison false when no such argument exists.
                string propertyBundleStartPlg = Array.Find(commandLineArgs, a => a.StartsWith("startplg"));
                if (propertyBundleStartPlg?.Split('=').Length > 1)
                {
                    // For example, "startplg=My Plugin" is stored as "my_plugin": the text after
                    // the first '=' is lowercased and its spaces become underscores.
                    SetVariable("CLI_ARG_STARTPLG", propertyBundleStartPlg.Split('=')[1].ToLowerInvariant().Replace(' ', '_'), VariableTyp.String);
                }
                #endregion CLIAgruments

                // Detect only starts detection. The results arrive later through the OnDetect*
                // callbacks, which fill _ViewModel.Packages and DetectedScenario.
                Engine.Detect();

                // Blocks this thread in one-second steps until OnDetectComplete sets the flag, so
                // Pre_Install and the scenario checks below always see complete detection results.
                while (!_detectCompleted)
                {
                    Thread.Sleep(1000);
                }

                // The prerequisite checks are skipped for uninstall, so a machine that fails the
                // install requirements can still remove the product.
                if(this.Command.Action != LaunchAction.Uninstall){
                	Engine.Log(LogLevel.Verbose, "Pre_Install");
                	Pre_Install();
                }

                // Any of the three quiet switches selects silent mode. The window is created in
                // both branches because the silent path writes to _window.progressInfo.
                if (commandLineArgs.Contains("-quiet") || commandLineArgs.Contains("/quiet") || commandLineArgs.Contains("/q"))
                {
                	Engine.Log(LogLevel.Verbose, "Is quiet");
                    //Handle silent installations
                    CreateWindow();
                    _ViewModel.IsSilent = true;
                }
                else
                {
                    CreateWindow();

                    //Handle UI installations
                }
                // Interactive mode shows the window and pumps messages until _window_Closed calls
                // InvokeShutdown. The culture handler is attached again each time the window is
                // recreated.
                if (!_ViewModel.IsSilent)
                {
                    _window.cboboxCulture.SelectionChanged += CboboxCulture_SelectionChanged;
                    this._window.Show();
                    Dispatcher.Run();
                }
                else if (_ViewModel.IsSilent)
                {
                	Engine.Log(LogLevel.Verbose, "Is Silent");
                    // The silent path plans straight away. OnPlanComplete then calls Apply, and
                    // OnApplyComplete quits the engine and shuts down the dispatcher that is run
                    // below.
                    if (this.Command.Action == LaunchAction.Install)
                    {
                    	Engine.Log(LogLevel.Verbose, "Action is Install");
                        _ViewModel.IsBusy = true;
                        Engine.Log(LogLevel.Verbose, "DetectedScenario is " + _ViewModel.DetectedScenario.ToString());
                    	
                        // For an upgrade, the install directory and company folder found earlier
                        // are written back into the engine before planning, so the upgrade uses
                        // the same location. An Install scenario or the default scenario takes the
                        // next branch; any other scenario plans nothing here.
                        if (_ViewModel.DetectedScenario == Scenario.MajorUpgrade || _ViewModel.DetectedScenario == Scenario.MinorUpgrade)
                        {
                            if (!string.IsNullOrWhiteSpace(_ViewModel.InstallDir)) _ViewModel.Bootstrapper.Engine.StringVariables["InstallDir"] = _ViewModel.InstallDir;
                            _ViewModel.Bootstrapper.Engine.StringVariables["ProductManufacturerFolder"] = RALDAVIK.Common.Shop_Data_Transfer.Config.folderCompanyName;
                            _ViewModel.Bootstrapper.Engine.Plan(LaunchAction.Install);
                            _ViewModel.CurrentAction = CurrentAction.MajorUpgrade;
                        }
                        else if (_ViewModel.DetectedScenario == Scenario.Install || _ViewModel.DetectedScenario == default(Scenario))
                        {
                            // Same variable setup as the upgrade branch. The only difference is
                            // that CurrentAction is Install, which selects the texts shown by
                            // OnApplyComplete.
                            if (!string.IsNullOrWhiteSpace(_ViewModel.InstallDir)) _ViewModel.Bootstrapper.Engine.StringVariables["InstallDir"] = _ViewModel.InstallDir;
                            _ViewModel.Bootstrapper.Engine.StringVariables["ProductManufacturerFolder"] = RALDAVIK.Common.Shop_Data_Transfer.Config.folderCompanyName;
                            _ViewModel.Bootstrapper.Engine.Plan(LaunchAction.Install);
                            _ViewModel.CurrentAction = CurrentAction.Install;
                        }
                        // The localized progress template is first expanded by the engine, which
                        // fills bundle variables, and then formatted with the localized verb.
                        _window.progressInfo.Text = string.Format(_ViewModel.Bootstrapper.Engine.FormatString(Properties.Resources.progressInfo), Properties.Resources.installed);
                        // Tab 4 is the tab used while work is in progress; OnExecuteFilesInUse
                        // also returns to it.
                        _ViewModel.SelectedTab = 4;
                    }
                    else if (this.Command.Action == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Uninstall)
                    {
                        _ViewModel.IsBusy = true;
                        _ViewModel.Bootstrapper.Engine.Plan(LaunchAction.Uninstall);
                        _ViewModel.CurrentAction = CurrentAction.Uninstall;

                        _window.progressInfo.Text = string.Format(_ViewModel.Bootstrapper.Engine.FormatString(Properties.Resources.progressInfo), Properties.Resources.uninstalled);
                        _ViewModel.SelectedTab = 4;
                    }
                    else if (this.Command.Action == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Repair)
                    {
                        _ViewModel.IsBusy = true;
                        _ViewModel.Bootstrapper.Engine.Plan(LaunchAction.Repair);
                        _ViewModel.CurrentAction = CurrentAction.Repair;
                        this._window.progressInfo.Text = string.Format(_ViewModel.Bootstrapper.Engine.FormatString(Properties.Resources.progressInfo), Properties.Resources.repaired);
                        _ViewModel.SelectedTab = 4;
                    }

                    // In silent mode this pump ends only when OnApplyComplete calls
                    // InvokeShutdown.
                    Dispatcher.Run();
                }

                Engine.Log(LogLevel.Verbose, string.Format("Run Command.Display: {0}; LastResultCode: {1}", this.Command.Display.ToString(),_ViewModel.LastResultCode));

                // Both branches quit the same way. A LastResultCode of -1 is passed as 0, and any
                // other code is passed unchanged.
                if (this.Command.Display == Display.Embedded)
                {
                    this.Engine.Quit(_ViewModel.LastResultCode == -1 ? 0 : _ViewModel.LastResultCode);
                }
                else
                {
                    this.Engine.Quit(_ViewModel.LastResultCode == -1 ? 0 : _ViewModel.LastResultCode);
                }
            }
            catch (Exception ex)
            {
            	// The exception object goes into the report as its JSON-serialized additional
            	// data.
            	LogWebservice(SetupBundleUI.InstallationService.InstallState.FAILURE, ex);
                _ViewModel.LogAndSendEmbeddedError(ex.HResult, ex, (int)_hwndParent, true);
                Engine.Quit(ex.HResult);
            }
        }

        /// <summary>
        /// Attached to the Error event in Run, on top of the OnError override. It appends the
        /// serialized event arguments to the view model's log, which LogWebservice later includes
        /// in the SUCCESS report.
        /// </summary>
        private void SetupBundleBA_Error(object sender, ErrorEventArgs e)
        {
            _ViewModel.Log.Add("ExecutePackageCompleteEventArgs: " + RALDAVIK.Common.Helper.SerializeToJSON(e));
        }

        /// <summary>
        /// Changing the language recreates the window so its resources load again in the new
        /// culture. The view model is kept, so state is not lost.
        /// </summary>
        private void CboboxCulture_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CultureInfo ci = (sender as ComboBox).SelectedItem as CultureInfo;
            // Does nothing when the chosen item is already the current culture. This stops the new
            // window's combo box, which selects the current culture, from starting the rebuild
            // again.
            if (ci != null && ci.TwoLetterISOLanguageName != _ViewModel.CurrentCulture && ci != System.Threading.Thread.CurrentThread.CurrentUICulture)
            {
                // The close handlers are removed before Close. Otherwise _window_Closed would shut
                // down the dispatcher and end Run, and MainWindow_Closing would run its own
                // closing logic.
                _window.Closing -= _window.MainWindow_Closing;
                _window.Closed -= _window.MainWindow_Closed;
                _window.Closed -= _window_Closed;
                e.Handled = true;
                _window.Close();
                RALDAVIK.Common.SystemHelper.SetCulture(ci);
                // Called with the resource type after the culture change. The return value is not
                // used.
                MainViewModel.GetCultures(typeof(Properties.Resources));
                _ViewModel.CurrentCulture = ci.TwoLetterISOLanguageName;
                CreateWindow();
                _window.cboboxCulture.SelectionChanged += CboboxCulture_SelectionChanged;
                _window.Show();
            }
        }

        #region Webservice
        /// <summary>
        /// Sends an installation state to the web service and always returns true unless an
        /// exception is thrown, which yields false. If the site does not answer with HTTP 200,
        /// nothing is sent and the result is still true.
        /// </summary>
        static internal bool LogWebservice(SetupBundleUI.InstallationService.InstallState state, object additionals = null)
        {
            try
            {
                // When the additional object is the view model, every line of the bundle log file
                // is appended to its Log first, so the serialized view model carries the whole
                // log.
                MainViewModel vm = additionals as MainViewModel;
                if (vm != null && !RALDAVIK.Common.StringExtension.IsNullOrWhiteSpace(vm.LogFile) && File.Exists(vm.LogFile))
                {
                    vm.Log.Add("Log:");
                    vm.Log.AddRange(File.ReadAllLines(vm.LogFile));
                }

                // Checks the endpoint's availability before building the service client, so an
                // unreachable service skips the call.
                if (RALDAVIK.Common.WebHelper.CheckWebsite(WebserviceUri.AbsoluteUri) == System.Net.HttpStatusCode.OK)
                {
                    var endpointAddress = RALDAVIK.Common.Shop_Data_Transfer.WSHelper.getEndpointAddress(WebserviceUri);
                    using (SetupBundleUI.InstallationService.installServicePortTypeClient insvr = new SetupBundleUI.InstallationService.installServicePortTypeClient(RALDAVIK.Common.Shop_Data_Transfer.WSHelper.GetChannelBinding(WebserviceUri), endpointAddress))
                    {
                        if (WebserviceUri.Scheme == "https") RALDAVIK.Common.Shop_Data_Transfer.WSHelper.setSslCertificateAuthentication(insvr);

                        // Depends on Run having set the static ProductName and BundleVersion. A
                        // null BundleVersion throws here, and the catch turns that into false.
                        insvr.setSetup(ProductName, BundleVersion.ToString(), state, RALDAVIK.Common.Helper.SerializeToJSON(additionals));
                    }
                }
                return true;
            }
            catch (Exception me)
            {
                return false;
            }
        }
        #endregion Webservice

        #region Pre-Installation
        /// <summary>
        /// Reads BootstrapperApplicationData.xml from the assembly's folder every time it is
        /// accessed and returns its root element in the manifest namespace. It returns null if the
        /// root has a different name.
        /// </summary>
        public XElement ApplicationData
        {
            get
            {
                using (var reader = new StreamReader(Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "BootstrapperApplicationData.xml")))
                {
                    var doc = XDocument.Parse(reader.ReadToEnd());
                    return doc.Element(ManifestNamespace + "BootstrapperApplicationData");
                }
            }
        }

        //methods run before the installation begins
        protected internal void Pre_Install()
        {
            // Pre_Install gathers the requirement variables and decides on at most one blocking
            // message. It checks, in order, compatibility mode, Windows Installer, running
            // processes, then instance, operating system, RAM and screen size. It may set
            // HostProgramUpdate and chooses the start tab. Exceptions are logged and sent, not
            // thrown.
            try
            {
                //get available ram
                var comp = new Microsoft.VisualBasic.Devices.ComputerInfo();
                ulong freeram = comp.AvailablePhysicalMemory; //<- not used, maybe we should not use this

                //required ram (passed in by an msi property => condition)
                ulong reqram = 0;
                Nullable<long> conditionMinimumRam;
                GetVariable("MinimumRam", out conditionMinimumRam);
                // A variable that is set yields its digits through ToString, and those are
                // converted to an unsigned value. A missing variable keeps the requirement at 0,
                // and 0 always passes.
                if (conditionMinimumRam.HasValue && conditionMinimumRam.ToString().Length > 0)
                    reqram = Convert.ToUInt64(conditionMinimumRam.ToString());

                //required resolution (passed in by a msi property => condition)
                int minheight = 0;

                Nullable<long> conditionHeight;
                // Width and height follow the same pattern. A missing variable leaves 0, which
                // never blocks.
                GetVariable("MinScreenHeight", out conditionHeight);
                if (conditionHeight.HasValue && conditionHeight.ToString().Length > 0)
                    minheight = Convert.ToInt32(conditionHeight.ToString());

                int minwidth = 0;
                Nullable<long> conditionWidth;
                GetVariable("MinScreenWidth", out conditionWidth);
                if (conditionWidth.HasValue && conditionWidth.ToString().Length > 0)
                    minwidth = Convert.ToInt32(conditionWidth.ToString());

				// These hold engine condition strings. A condition that evaluates true blocks the
				// install; it is not a requirement that must hold.
				string conditionCmpMode, conditionWinInst, condx64MOS, condx32MOS, conditionMinOS;
                GetVariable("ConditionCompatibilityMode", out conditionCmpMode);
                GetVariable("ConditionWinInstaller", out conditionWinInst);
                GetVariable("Conditionx64MinOS", out condx64MOS);
                GetVariable("Conditionx32MinOS", out condx32MOS);
                GetVariable("MinOS", out conditionMinOS);

                // Starts as an empty array, so with no WarningProcesses variable no process
                // matches.
                string[] warningProcesses = new string[0];
				string propertyWarningProcesses;
                GetVariable("WarningProcesses", out propertyWarningProcesses);
                if(propertyWarningProcesses != null)
                {
                    // The list is colon-separated and empty entries are dropped, so "a::b:" gives
                    // the names a and b.
                    warningProcesses = propertyWarningProcesses.Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                }

                // Matches on Process.ProcessName, which carries no ".exe" extension. The query is
                // lazy and runs again each time Any or Join enumerates it.
                var matchingProcesses = System.Diagnostics.Process.GetProcesses().Where(a => warningProcesses.Contains(a.ProcessName));
                // GroupBy removes duplicates, so three running instances of "a" appear once, as
                // "a" in quotes.
                var matchingProcessNames = matchingProcesses.GroupBy(a => a.ProcessName).Select(a => "\"" + a.Key + "\"" );

                Version parentProductVersion;
                GetVariable("ParentProductVersion", out parentProductVersion);

                Version requiredPluginContractsVersion;
                GetVariable("RequiredPluginContractsVersion", out requiredPluginContractsVersion);

                Version actualPluginContractsVersion;
                GetVariable("PluginContractsVersion", out actualPluginContractsVersion);

                string pluginAssemblys;
                GetVariable("PluginMinVersionAssemblys", out pluginAssemblys);
                string RequiredAssemblyIdentities;
                GetVariable("RequiredAssemblyIdentities", out RequiredAssemblyIdentities);
				string RequiredHostAssemblyIdentity;
                GetVariable("RequiredHostAssemblyIdentity", out RequiredHostAssemblyIdentity);

                bool isAssemblyUpdateRequired = false;
                if (!string.IsNullOrWhiteSpace(pluginAssemblys) && parentProductVersion != null && parentProductVersion > new Version("0.0.0.0"))
                {
                    // RequiredAssemblyIdentities is split on the three-character separator "@|@",
                    // giving one identity string per assembly.
                    string[] AssemblyIdentities = RequiredAssemblyIdentities.Split(new[] { "@|@" }, StringSplitOptions.RemoveEmptyEntries);
                    var PluginAssemblysList = pluginAssemblys.Split(';');
                    for (int i = 0; i < PluginAssemblysList.Length; i++)
                    {
                        string assembly = PluginAssemblysList[i];
                        // The first identity that starts with the assembly name is used, so an
                        // assembly name that prefixes another name can match that other entry.
                        string AssemblyIdentity = Array.Find(AssemblyIdentities, a => a.StartsWith(assembly));
                        string pluginMinAssemblyVersion = AssemblyIdentity?.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries).ElementAtOrDefault(1)?.Trim().Substring("Plugin=".Length + 1);

                        Version minAssemblyVersion;
                        // An identity that is missing or does not parse is skipped silently. Only
                        // parsed minimum versions are checked.
                        if (Version.TryParse(pluginMinAssemblyVersion, out minAssemblyVersion))
                        {
                            Version assemblyVersion;
                            GetVariable(assembly + "Version", out assemblyVersion);

                            if (assemblyVersion == null || assemblyVersion.CompareTo(minAssemblyVersion) == -1)
                            {
                                isAssemblyUpdateRequired = true;
                                if (assemblyVersion == null)
                                    Engine.Log(LogLevel.Standard, string.Format("The assembly {0}.dll is required in the version {1}, but could not be found", assembly, minAssemblyVersion.ToString()));
                                else
                                    Engine.Log(LogLevel.Standard, string.Format("The assembly {0}.dll is not installed in the required version {1}", assembly, minAssemblyVersion.ToString()));
                            }
                        }
                    }
                }


                //create warning message
                string blockingMessage = "";

                // The else-if chain stops at the first blocking cause. The assembly-update flag is
                // set only when none of the three earlier checks blocked.
                if (conditionCmpMode?.Length > 0 && Engine.EvaluateCondition(conditionCmpMode))
                    blockingMessage = Properties.Resources.error_CompatibilityMode;
                else if(conditionWinInst?.Length > 0 && Engine.EvaluateCondition(conditionWinInst))
                    blockingMessage = Properties.Resources.error_WinInstaller;
                else if(matchingProcesses.Any())
                    blockingMessage = string.Format(Properties.Resources.runningWarningProccesses, string.Join(", ", matchingProcessNames));
				else if (isAssemblyUpdateRequired)
				{
					// Requests the host program update through a numeric engine variable instead
					// of blocking the install.
					SetVariable("HostProgramUpdate", "1", VariableTyp.Numeric);
				}
                //if there is no blocking process, we start checking RAM and curent resoloution
                if (blockingMessage.Length == 0 && Command.Display != Display.Embedded)
                {
	                // Runs only for non-embedded launches with no earlier block. A later operating
	                // system, RAM or screen failure below overwrites the "already running"
	                // message.
	                if (!IsSingleInstance())
	                {
	                    blockingMessage = Properties.Resources.error_setupIsAleadyRunning;
	                }
	                
	                if (Command.Action != Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Uninstall || Command.Display != Display.Embedded)
	                {
		                // Checked in order: 64-bit OS condition, 32-bit OS condition, then RAM and
		                // screen. RAM is TotalPhysicalMemory in bytes divided down to MB, so
		                // 8589934592 bytes gives 8192, which passes a MinimumRam of 4096. The
		                // screen fails if either side of the primary screen is smaller.
		                if(condx64MOS?.Length > 0 && Engine.EvaluateCondition(condx64MOS))
		                    blockingMessage = string.Format(Properties.Resources.error_OS2Old, string.Join(" " + Properties.Resources.or + " ", conditionMinOS.Split(';')));
		                //x86/32 Bit does not work anymore, hope nobody needs it :/
		                else if (condx32MOS?.Length > 0 && Engine.EvaluateCondition(condx32MOS))
		                    blockingMessage = string.Format(Properties.Resources.error_OS2Old, string.Join(" " + Properties.Resources.or + " ", conditionMinOS.Split(';')));
		                else if((comp.TotalPhysicalMemory / 1024 / 1024) < reqram)
	                        blockingMessage = string.Format(Properties.Resources.error_PhysicalMemoryTooLow, reqram);
		                else if(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width < minwidth || System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height < minheight)
		                    blockingMessage = string.Format(Properties.Resources.error_ScreenResolution, minwidth, minheight);
	                }
                }

                // Also requests the host update when the installed parent version is older than
                // the newest version in the host feed. For example, 3.1 against 3.2 sets
                // HostProgramUpdate.
                if (parentProductVersion != null && parentProductVersion > new Version("0.0.0.0") && 
					hostProgrammUpdateVersion != null && parentProductVersion < hostProgrammUpdateVersion)
				{
					SetVariable("HostProgramUpdate", "1", VariableTyp.Numeric);
				}

                //evaluate if the check of the are successful
                if (blockingMessage.Length > 0)
                {
                    Engine.Log(LogLevel.Error, blockingMessage);
                    // In an embedded launch the blocking text also goes to the parent process as
                    // an embedded error with code 0.
                    if (Command.Display == Display.Embedded && Engine != null)
                        Engine.SendEmbeddedError(0, blockingMessage, 0);
                    _ViewModel.ErrorMessage = blockingMessage;
                    // When a bundle update is available, tab 1 is shown instead of the error tab
                    // 8, the same tab OnDetectUpdateComplete selects for an available update.
                    _ViewModel.SelectedTab = _ViewModel.BundleUpdateAvailable ? 1 : 8;
                }
                else
                {
                    // If nothing blocks, tab 3 is preselected when uninstall is possible, matching
                    // the choice made in OnDetectComplete.
                    if (_ViewModel.CanUninstall)
                        _ViewModel.SelectedTab = 3;
                }
            }
            catch (Exception ex)
            {
                _ViewModel.LogAndSendEmbeddedError(ex.HResult, ex, (int)_hwndParent, true);
            }
        }

        /// <summary>
        /// Downloads an Atom update feed and returns the highest version found in its
        /// appsyn:version elements. It returns null if the download, parsing or lookup fails, and
        /// also if no version parses.
        /// </summary>
        private Version GetNewestUpdateVersion(string uri)
        {
            try
            {
                string xml = null;
                using (RALDAVIK.Common.Net.WebClient myWebClient = new RALDAVIK.Common.Net.WebClient())
                {
                    // The download is synchronous and runs on Run's thread before detection
                    // starts.
                    xml = myWebClient.DownloadString(new Uri(uri));
                }

                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(xml);

                List<Version> versions = new List<Version>();

                // The "entry" lookup matches the local tag name only. If no entry exists, Item(0)
                // is null and the next call throws into the catch, which returns null.
                var entry = xmlDocument.GetElementsByTagName("entry");
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDocument.NameTable);
                nsmgr.AddNamespace("atom", "http://www.w3.org/2005/Atom");
                nsmgr.AddNamespace("appsyn", "http://appsyndication.org/2006/appsyn");
                // The query begins with "//", so it searches the whole document for
                // appsyn:version, not just the first entry.
                var versionNodes = entry.Item(0).SelectNodes("//appsyn:version", nsmgr);

                for (int i = 0; i < versionNodes.Count; i++)
                {
                    var versionNode = versionNodes.Item(i);
                    Version version;
                    // The first character of the text is dropped before parsing. For example,
                    // "v2.3.1" becomes 2.3.1, and a text of one character or less is skipped.
                    if (versionNode != null && versionNode.HasChildNodes && versionNode.InnerText.Length > 1 && Version.TryParse(versionNode.InnerText.Substring(1), out version))
                    {
                        versions.Add(version);
                    }
                }
                // Max over an empty list of Version references returns null and does not throw.
                return versions.Max();
            }
            catch (Exception ex)
            {
                // The failure is only logged. The caller gets null and then writes no
                // update-version variable.
                _ViewModel.Bootstrapper.Engine.Log(LogLevel.Error, ex.Message);
                return null;
            }
        }
        #endregion Pre-Installation

        #region Window
        /// <summary>
        /// Creates a new window bound to the shared view model, wires Closed to shut down the
        /// bootstrapper dispatcher, and records its handle. Run and the culture switch both call
        /// it.
        /// </summary>
        private void CreateWindow()
        {
            this._window = new MainWindow();

            Engine.Log(LogLevel.Verbose, "_window created");

            _window.DataContext = _ViewModel;

            Engine.Log(LogLevel.Verbose, "DataContext setted");

            // Closing the window is what ends interactive mode: _window_Closed stops the
            // dispatcher loop that Run is blocked in.
            this._window.Closed += new EventHandler(this._window_Closed);

            Engine.Log(LogLevel.Verbose, "Closed Event setted");

            // Records the window's native handle for Engine.Apply and for error reporting.
            _hwndParent = (_window == null) ? IntPtr.Zero : new System.Windows.Interop.WindowInteropHelper(_window).Handle;

            Engine.Log(LogLevel.Verbose, "_hwndParent setted");
        }

        /// <summary>
        /// Stops the dispatcher started in Run, so Run continues to its Quit call.
        /// </summary>
        private void _window_Closed(object sender, EventArgs e)
        {
            _BootstrapperDispatcher.InvokeShutdown();
        }

        /// <summary>
        /// Returns false when another process already holds the named mutex. Otherwise it creates
        /// and keeps an owned mutex and returns whether that mutex was newly created.
        /// </summary>
        private bool IsSingleInstance(string uniqueName = null)
        {
            string upgradeCode;
            GetVariable("BundleUpgradeCode", out upgradeCode);

            // The name combines the bundle upgrade code with the original file name of this
            // process's executable, so different bundles with the same upgrade code do not block
            // each other.
            string productCode = System.IO.Path.GetFileName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileVersionInfo.OriginalFilename);
            uniqueName = uniqueName ?? string.Format("{0}_{1}", upgradeCode, productCode);
            try
            {   // Only one process is allowed
                // Succeeds only if the mutex already exists. Its handle is closed at once, and the
                // method falls through to return false.
                System.Threading.Mutex.OpenExisting(uniqueName).Dispose();
                // If the process is already exists, we can’t get here( it shoud be a error occured)
            }
            catch
            {
                // If the process is first attempt, will get there.
                bool createdNew;
                // Reached when OpenExisting throws. The mutex is created and initially owned, and
                // the field keeps it alive until Dispose or OnExecuteProgress releases it.
                this.mutex = new System.Threading.Mutex(true, uniqueName, out createdNew);
                return createdNew;
            }
            return false;
        }
        #endregion Window

        #region Variable_Methods
        /// <summary>
        /// A null value is ignored, so an engine variable is never cleared or overwritten with
        /// null. An unknown type also writes nothing.
        /// </summary>
        public void SetVariable(string name, object value, VariableTyp typ)
        {
            if (value != null)
            {
                switch (typ)
                {
                    case VariableTyp.String:
                        Engine.StringVariables[name] = value.ToString();
                        break;
                    case VariableTyp.Numeric:
                        // The text is parsed as an invariant integer. For example, 1 or "1"
                        // becomes 1L, while "1.5" throws FormatException to the caller.
                        Engine.NumericVariables[name] = long.Parse(value.ToString(), System.Globalization.CultureInfo.InvariantCulture);
                        break;
                    case VariableTyp.Version:
                        Engine.VersionVariables[name] = Version.Parse(value.ToString());
                        break;
                }
            }
        }

        /// <summary>
        /// The three overloads share a contract: a null name throws ArgumentNullException, and a
        /// name missing from that variable table yields null instead of throwing.
        /// </summary>
        public void GetVariable(string name, out string variable)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            variable = null;
            if (Engine.StringVariables.Contains(name))
            {
                variable = Engine.StringVariables[name];
            }
        }

        /// <summary>
        /// Reads only the numeric table. A variable stored as a string under the same name is not
        /// found here.
        /// </summary>
        public void GetVariable(string name, out long? variable)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            variable = null;
            if (Engine.NumericVariables.Contains(name))
            {
                variable = Engine.NumericVariables[name];
            }
        }
        public void GetVariable(string name, out Version variable)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            variable = null;
            if (Engine.VersionVariables.Contains(name))
            {
                variable = Engine.VersionVariables[name];
            }
        }

        /// <summary>
        /// Gives a tri-state reading of a numeric variable: missing is null, exactly 1 is true, and
        /// any other number is false.
        /// </summary>
        public bool? GetBoolVariable (string variableName)
        {
            bool? variable = null;
            if (Engine.NumericVariables.Contains(variableName))
            {
                variable = Engine.NumericVariables[variableName] == 1;
            }
            return variable;
        }
        #endregion Variable_Methods

        #region Display_Size
        /// <summary>
        /// Divides by 1048576 (1024 × 1024) and keeps one decimal using the current culture. For
        /// example, 1572864 bytes becomes "1.5 MB", or "1,5 MB" with a comma-decimal culture.
        /// </summary>
        private string FormatSizeMb(long size)
        {
            var sizeConvert = Convert.ToDecimal(size) / Convert.ToDecimal(1048576); //1048576 ensprechen 1024KB
            return string.Format("{0} MB", sizeConvert.ToString("0.0",System.Globalization.CultureInfo.CurrentCulture));
		}

        /// <summary>
        /// Used during UpdateReplace caching to show, for example, "5.0 MB" of "20.0 MB" in the
        /// localized download template.
        /// </summary>
        private void SetDownloadProgressMessage(long currentBytes, long totalBytes)
        {
            _ViewModel.Message = string.Format(Properties.Resources.downloading, FormatSizeMb(currentBytes), FormatSizeMb(totalBytes));
        }
        #endregion Display_Size

        /// <summary>
        /// Decides where the engine should find a missing package or container. During uninstall it
        /// points a package being removed at its bundle cache path from the uninstall registry. A
        /// missing local file with a download source is downloaded. The attached container is
        /// pointed at the original bundle source once.
        /// </summary>
        protected override void OnResolveSource(ResolveSourceEventArgs args)
        {
            try
            {
                // The base handler runs first. The branches below overwrite args.Result only when
                // they apply.
                base.OnResolveSource(args);
                //if the user should be install an product, which is also exist on the local machine
                //then can burn doesn't know which source to use => donwnload process start
                //therby set the LocalSource to the original productCache path to prevent this
                //see: https://github.com/wixtoolset/issues/issues/5204
                if (Command.Action == LaunchAction.Uninstall && _ViewModel.Packages.Any(a => a.Id == args.PackageOrContainerId && (a.RequestState == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RequestState.ForceAbsent || a.RequestState == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RequestState.Absent)))
                {
                    // The bundle's package display name and the manufacturer select the uninstall
                    // registry entry whose BundleCachePath value is read.
                    string path = RALDAVIK.Common.RegistryHelper.GetUninstallValue(Array.Find(BADxmlBundle.Packages, a => a.Id == args.PackageOrContainerId).DisplayName, this._manufacturer, "BundleCachePath");
                    if (!string.IsNullOrWhiteSpace(path))
                    {
                        // Retry makes the engine resolve the package again from the local path
                        // that was just set.
                        Engine.SetLocalSource(args.PackageOrContainerId, args.PayloadId, path);
                        args.Result = Result.Retry;
                        return;
                    }
                }
                //when opening the bundle from c:\bundlecache, wixattachedcontainer lib was failing as it could not be located in the source path. Because it's a smaller package, it was packaged, but it's not working when the bundle it's installed from the bundlecache.
				//therby set the LocalSource to the original source path or to the package (if exist) to prevent this
                if (!File.Exists(args.LocalSource) && !string.IsNullOrEmpty(args.DownloadSource))
                {
                    // Download is chosen only when the local file is missing and a download URL
                    // exists.
                    Engine.Log(LogLevel.Standard, "ResolveSource event: " + "Set Result to Download");
                    args.Result = Result.Download;
                }
                else if (!File.Exists(args.LocalSource) && string.IsNullOrEmpty(args.DownloadSource) && attachedContainerRetries == 0 && args.PackageOrContainerId == "WixAttachedContainer")
                {
                    // Incremented before the retry, so a second resolve failure for the container
                    // no longer enters this branch and keeps the base handler's result.
                    attachedContainerRetries++;
                    Engine.Log(LogLevel.Standard, "ResolveSource event: " + "Set WixAttachedContainer LocalSource to " + Engine.FormatString("[WixBundleOriginalSource]"));
                    Engine.SetLocalSource(args.PackageOrContainerId, args.PayloadId, Engine.FormatString("[WixBundleOriginalSource]"));
                    Engine.Log(LogLevel.Standard, "ResolveSource event: " + "Retry");
                    args.Result = Result.Retry;
                }
            }
            catch (Exception ex)
            {
                _ViewModel.LogAndSendEmbeddedError(ex.HResult, ex, (int)_hwndParent, true);
            }
        }

        /// <summary>
        /// Records the final status. In silent mode it quits at once; otherwise it builds the
        /// success or error text and tab and reports SUCCESS to the web service. It cancels the
        /// result if the user cancelled.
        /// </summary>
        protected override void OnApplyComplete(ApplyCompleteEventArgs args)
        {
            try
            {
                Engine.Log(LogLevel.Verbose, string.Format("OnApplyComplete: Status {0}",args.Status));
                if (args != null)
                {
                    // LastResultCode is also the exit code that Run passes to Engine.Quit after
                    // the dispatcher stops.
                    _ViewModel.LastResultCode = args.Status;
                }
				
                // In silent mode Quit is called here with the raw status, and InvokeShutdown then
                // lets Run leave Dispatcher.Run and quit again with the mapped code.
                if (_ViewModel.IsSilent)
                {
                    if (_ViewModel.Bootstrapper != null && _ViewModel.Bootstrapper.Engine != null)
                    {
                        _ViewModel.Bootstrapper.Engine.Quit(_ViewModel.LastResultCode);
                    }
                    _BootstrapperDispatcher.InvokeShutdown();
                    return;
                }

                if (args != null) {
	                // A Result of None leads to a fresh Detect, which refreshes package states
	                // and, through OnDetectComplete, the installed flag and the tab.
	                if (Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.None.Equals(args.Result))
	                {
	                    Engine.Detect();
	                }
                }

                // Statuses that IsError accepts do not produce the MSI error message.
                if (args != null && IsError(args.Status))
                {
                    _ViewModel.Log.Add("ApplyCompleteEventArgs: " + RALDAVIK.Common.Helper.SerializeToJSON(args));
                    _ViewModel.SetErrorMessage(Properties.Resources.error_msi);
                }

                // The success texts apply only when the status was 0 and the user did not cancel.
                // Any non-zero status, even one IsError accepts, goes to the error branch below,
                // provided ErrorMessage is set.
                if (_ViewModel.LastResultCode == 0 && !_ViewModel.IsCancelled)
                {
                    // Pauses the engine callback thread for one second before the finish tab is
                    // set.
                    Thread.Sleep(1000);
                    if (_ViewModel.CurrentAction == CurrentAction.Install || _ViewModel.CurrentAction == CurrentAction.MajorUpgrade)
                    {
                        _ViewModel.SuccessFinishMessage = string.Format(Properties.Resources.message_successfully, Properties.Resources.install);
                        _ViewModel.SelectedTab = 7;
                    }
                    else if (_ViewModel.CurrentAction == CurrentAction.Repair)
                    {
                        _ViewModel.SuccessFinishMessage = string.Format(Properties.Resources.message_successfully, Properties.Resources.repair);
                        _ViewModel.SelectedTab = 7;
                    }
                    else if (_ViewModel.CurrentAction == CurrentAction.Uninstall)
                    {
                        _ViewModel.SuccessFinishMessage = string.Format(Properties.Resources.message_successfully, Properties.Resources.uninstall);
                        _ViewModel.SelectedTab = 7;
                    }

                    // Both a required and an already-started restart add the restart notice. The
                    // "please restart" request is added only for install, upgrade and repair, not
                    // for uninstall.
                    if (args.Restart == ApplyRestart.RestartRequired ||
                        args.Restart == ApplyRestart.RestartInitiated)
                    {
                        // Adds a separating space unless the message already ends with one.
                        // LastOrDefault returns '\0' for an empty string, so a space is added then
                        // too.
                        if (_ViewModel.SuccessFinishMessage.LastOrDefault() != ' ') _ViewModel.SuccessFinishMessage += " ";
                        _ViewModel.SuccessFinishMessage += Properties.Resources.message_restartRequired;

                        if (_ViewModel.CurrentAction == CurrentAction.Install || _ViewModel.CurrentAction == CurrentAction.MajorUpgrade || _ViewModel.CurrentAction == CurrentAction.Repair)
                        {
                            _ViewModel.SuccessFinishMessage += " " + Properties.Resources.please_restart;
                        }
                        _ViewModel.SelectedTab = 7;
                    }
					
                    // Passing the view model makes LogWebservice attach the bundle log to the
                    // report.
                    LogWebservice(SetupBundleUI.InstallationService.InstallState.SUCCESS, _ViewModel);
                }
                else if (_ViewModel.ErrorMessage != null && _ViewModel.ErrorMessage.Length > 0)
                {
                    // Wraps the collected error in a localized finish template chosen by the
                    // current action. Unknown actions use the default template, which has no
                    // action word.
                    _ViewModel.SelectedTab = 8;
                    if (_ViewModel.CurrentAction == CurrentAction.MajorUpgrade || _ViewModel.CurrentAction == CurrentAction.Install)
                    {
                        _ViewModel.SetErrorMessage(string.Format(Properties.Resources.error_Finish, Properties.Resources.install, global::System.Environment.NewLine, _ViewModel.ErrorMessage));
                    }
                    else if (_ViewModel.CurrentAction == CurrentAction.Repair)
                    {
                        _ViewModel.SetErrorMessage(string.Format(Properties.Resources.error_Finish, Properties.Resources.repair, global::System.Environment.NewLine, _ViewModel.ErrorMessage));
                    }
                    else if (_ViewModel.CurrentAction == CurrentAction.Uninstall)
                    {
                        _ViewModel.SetErrorMessage(string.Format(Properties.Resources.error_Finish, Properties.Resources.uninstall, global::System.Environment.NewLine, _ViewModel.ErrorMessage));
                    }
                    else
                    {
                        _ViewModel.SetErrorMessage(string.Format(Properties.Resources.error_FinishDefault, global::System.Environment.NewLine, _ViewModel.ErrorMessage));
                    }
                }
                // Any earlier cancel, or a user cancel, is kept; everything else is acknowledged
                // with Ok.
                args.Result = (args.Result == Result.Cancel || _ViewModel.IsCancelled) ? Result.Cancel : Result.Ok;
                Engine.Log(LogLevel.Verbose, string.Format("OnApplyComplete End: Result {0}", args.Result));

            }
            catch (Exception ex)
            {
                _ViewModel.LogAndSendEmbeddedError(ex.HResult, ex, (int)_hwndParent, true);
            }
        }

        /// <summary>
        /// Maps the related bundle's operation to a Scenario on the view model. When several
        /// related bundles are reported, the last one wins. Downgrade also sets an error message,
        /// which OnDetectComplete turns into tab 8.
        /// </summary>
        protected override void OnDetectRelatedBundle(DetectRelatedBundleEventArgs args)
        {
            try
            {
                Engine.Log(LogLevel.Standard, $"Related bundle detected. RelationType is {args.RelationType}."+
                	$"This bundle's version is {_bundleVersion}, detected bundle's version is {args.Version}. Operation {args.Operation}");
                // The silent path in Run relies on this mapping: MajorUpgrade and MinorUpgrade
                // plan an upgrade, Install plans an install, and other scenarios plan nothing.
                switch (args.Operation)
                {
                    case RelatedOperation.Downgrade:
                        {
                            _ViewModel.DetectedScenario = Scenario.Downgrade;
                            _ViewModel.SetErrorMessage(Properties.Resources.FM_Downgrade);
                            break;
                        }
                    case RelatedOperation.Install:
                        {
                            _ViewModel.DetectedScenario = Scenario.Install;
                            break;
                        }
                    case RelatedOperation.MajorUpgrade:
                        {
                            _ViewModel.DetectedScenario = Scenario.MajorUpgrade;
                            break;
                        }
                    case RelatedOperation.MinorUpdate:
                        {
                            _ViewModel.DetectedScenario = Scenario.MinorUpgrade;
                            break;
                        }
                    case RelatedOperation.Remove:
                        {
                            _ViewModel.DetectedScenario = Scenario.Remove;
                            break;
                        }
                    case RelatedOperation.Repair:
                        {
                            _ViewModel.DetectedScenario = Scenario.Repair;
                            break;
                        }
                    //fallback (not needed by now)
                    default:
                        _ViewModel.DetectedScenario = Scenario.None;
                        break;
                }
                // The same pattern appears in most callbacks: an engine cancel or a user cancel
                // returns Cancel, and anything else returns Ok.
                args.Result = (args.Result == Result.Cancel || _ViewModel.IsCancelled) ? Result.Cancel : Result.Ok;
            }
            catch (Exception ex)
            {
                _ViewModel.LogAndSendEmbeddedError(ex.HResult, ex, (int)_hwndParent, true);
            }
        }

        protected override void OnDetectRelatedMsiPackage(DetectRelatedMsiPackageEventArgs args)
        {
        	Engine.Log(LogLevel.Verbose, string.Format("OnDetectRelatedMsiPackage Operation: {0}; PackageId: {1}", args.Operation,args.PackageId));
            // Only logs the related MSI package and passes the cancel state through.
            args.Result = (args.Result == Result.Cancel || _ViewModel.IsCancelled) ? Result.Cancel : Result.Ok;
        }

        /// <summary>
        /// Ends detection. It finalizes the update state, releases Run's wait loop, computes
        /// IsInstalled from the platform setup package, and picks tab 3 or the error tab.
        /// </summary>
        protected override void OnDetectComplete(DetectCompleteEventArgs args)
        {
            try
            {
	            Engine.Log(LogLevel.Standard,string.Format("OnDetectComplete Status: {0}", args.Status));
	
	            // Only a state still at Initializing becomes Current. States set by the update
	            // callbacks are kept.
	            if (_updateState == UpdateState.Initializing)
	            {
	                _updateState = UpdateState.Current;
	            }
	
	            // Releases the polling loop in Run. It is set before the view model updates below,
	            // so Run may continue while they are still running.
	            _detectCompleted = true;
	
	            _ViewModel.IsBusy = false;
	            if (_ViewModel.Packages.Count > 0)
	            {
	                // Looks up the package with id "Setup_" plus the configured platform. If it
	                // was not detected, First throws and the catch reports the error.
	                _ViewModel.IsInstalled = PackageState.Present.Equals(_ViewModel.Packages.First(x => x.Id == $"Setup_{RALDAVIK.Common.Shop_Data_Transfer.Config.platform.ToString()}").State);
	            }
	
	            // Tab 3 is chosen only while tab 0 is still selected, so a tab chosen earlier,
	            // such as 1 for an update, is kept.
	            if (_ViewModel.CanUninstall && _ViewModel.SelectedTab == 0)
	            {
	                _ViewModel.SelectedTab = 3;
	            }
	
	            // An error message from detection, such as a downgrade, always wins and shows tab
	            // 8.
	            if (_ViewModel.ErrorMessage != null && _ViewModel.ErrorMessage.Length > 0)
	            {
	                _ViewModel.SelectedTab = 8;
	            }
            }
            catch (Exception ex)
            {
                _ViewModel.LogAndSendEmbeddedError(ex.HResult, ex, (int)_hwndParent, true);
            }
        }

        /// <summary>
        /// Builds _ViewModel.Packages. Each detected package id appears only once, even when
        /// OnApplyComplete runs Detect again, and its latest state is stored on it.
        /// </summary>
        protected override void OnDetectPackageComplete(DetectPackageCompleteEventArgs args)
        {
            try
            {
                Engine.Log(LogLevel.Verbose, string.Format("OnDetectPackageComplete Status: {0}; State: {1}; PackageId: {2}", args.Status, args.State, args.PackageId));
                // Adds an entry only for ids not seen before, so repeated detection updates the
                // entries in place.
                if (!_ViewModel.Packages.Any(a => a.Id == args.PackageId))
                {
                    _ViewModel.Packages.Add(new Package(args.PackageId));
                }
                if (args != null)
                {
                    _ViewModel.Packages.Find(a => a.Id == args.PackageId).State = args.State;
                }
            }
            catch (Exception ex)
            {
                _ViewModel.LogAndSendEmbeddedError(ex.HResult, ex, (int)_hwndParent, true);
            }
        }

        /// <summary>
        /// Starts Apply as soon as planning succeeds, that is with a non-negative status. A failed
        /// plan only clears the busy flag. The static lock stops this from overlapping with
        /// OnExecuteProgress.
        /// </summary>
        protected override void OnPlanComplete(PlanCompleteEventArgs args)
        {
            try
            {
                Engine.Log(LogLevel.Standard, string.Format("OnPlanComplete Status: {0}", args.Status));
                lock (_lock)
                {
                    if (args != null && args.Status >= 0 && Engine != null)
                    {
                        Engine.Apply(_hwndParent);
                    }
                    else
                    {
                        _ViewModel.IsBusy = false;
                    }
                }
            }
            catch (Exception ex)
            {
                _ViewModel.LogAndSendEmbeddedError(ex.HResult, ex, (int)_hwndParent, true);
            }
        }

        /// <summary>
        /// Only logs the plan result and the package count.
        /// </summary>
        protected override void OnPlanBegin(PlanBeginEventArgs args)
        {
        	Engine.Log(LogLevel.Standard, string.Format("OnPlanBegin Result: {0}; PackageCount: {1}", args.Result, args.PackageCount));
        }

        /// <summary>
        /// Adjusts the requested state of each package during planning and then copies it onto the
        /// matching view-model package, which OnResolveSource reads during uninstall.
        /// </summary>
        protected void OnPlanPackageBegin(object sender, PlanPackageBeginEventArgs args)
        {
            if (args.PackageId.StartsWith("Plg_"))
            {
	            // Plugin packages are forced absent only in a real uninstall: not during an
	            // uninstall started as part of a related upgrade, and not when the action is
	            // Repair.
	            if (Command.Action == LaunchAction.Uninstall && !commandLineArgs.Contains("-burn.related.upgrade") && _ViewModel.CurrentAction != CurrentAction.Repair)
	            {
                    Version Plg_ProductVersion;
                    GetVariable(string.Format("{0}_ProductVersion", args.PackageId), out Plg_ProductVersion);
                    if (Plg_ProductVersion != null && Plg_ProductVersion > new Version("0.0.0.0")) { args.State = RequestState.ForceAbsent; }
                }
            }
            else if (args.PackageId == "HostProgram")
            {
                string condition;
                GetVariable("HostInstallCondition", out condition);
                // When HostInstallCondition evaluates false, the host program package is set to no
                // action instead of its planned state.
                if (!Engine.EvaluateCondition(condition))
                {
                    args.State = RequestState.None;
                }
            }

            //["PlanPackageBegin", PackageId: "NetFx461Redist", State: "Present"]
            _ViewModel.Packages.First(a => a.Id == args.PackageId).RequestState = args.State;
        }

        /// <summary>
        /// Attached in Run but does nothing.
        /// </summary>
        protected void OnPlanPackageComplete(object sender, PlanPackageCompleteEventArgs args)
        {
            //["PlanPackageComplete", PackageId: "NetFx461Redist", State: "Present", Status: Ok, ["ActionState": "Install"]]
        }

        /// <summary>
        /// Only logs and passes the cancel state through.
        /// </summary>
        protected override void OnExecuteBegin(ExecuteBeginEventArgs args)
        {
        	Engine.Log(LogLevel.Verbose, string.Format("OnExecuteBegin Result: {0}; PackageCount: {1}", args.Result, args.PackageCount));
            args.Result = (args.Result == Result.Cancel || _ViewModel.IsCancelled) ? Result.Cancel : Result.Ok;
        }

        /// <summary>
        /// A non-zero execute status records an MSI error. Under an UpdateReplace launch, status 0
        /// quits the engine with exit code 0.
        /// </summary>
        protected override void OnExecuteComplete(ExecuteCompleteEventArgs args)
        {
        	
            try
            {
                Engine.Log(LogLevel.Verbose, string.Format("OnExecuteComplete Status: {0}", args.Status));

                // Any non-zero status is treated as a failure here, including statuses that
                // IsError would accept.
                if (args.Status != 0)
                {
                    _ViewModel.Log.Add("ExecuteComplete Status: " + args.Status);
                    _ViewModel.SetErrorMessage(Properties.Resources.error_msi);
                }
                else
                {
                    if (_ViewModel.launchaction == LaunchAction.UpdateReplace && !IsError(args.Status))
                    {
                        Engine.Quit(0);
                    }
                    else if (_ViewModel.launchaction == LaunchAction.UpdateReplace && IsError(args.Status))
                    {
                        Engine.Quit(args.Status);
                    }
                }
            }
            catch (Exception ex)
            {
                _ViewModel.LogAndSendEmbeddedError(ex.HResult, ex, (int)_hwndParent, true);
            }
        }

        /// <summary>
        /// Blocks the engine thread until the user decides what to do with files in use, then maps
        /// that choice to the engine result. Silent mode preselects "don't close", which gives
        /// Ignore.
        /// </summary>
        protected override void OnExecuteFilesInUse(ExecuteFilesInUseEventArgs args)
        {
            try
            {
                foreach (string file in args.Files)
                {
                	Engine.Log(LogLevel.Standard, "FilesInUse: " + file);
                }
                // Resets the choice so that the polling loop below waits for a fresh answer.
                _ViewModel.OnFilesInUseClose = OnFilesInUseClose.none;

                if (_ViewModel.IsSilent)
                {
                    _ViewModel.OnFilesInUseClose = OnFilesInUseClose.filesInUseRadioDontClose;
                }

                _ViewModel.SelectedTab = 6;
                // Each reported entry is kept only if at least one running process has that name,
                // and the filtered list is what the files-in-use tab shows.
                _ViewModel.FilesInUseItems = args.Files.Where(a => Process.GetProcessesByName(a).Length > 0).ToList();
                CollectionViewSource.GetDefaultView(_ViewModel.FilesInUseItems).Refresh();


                // Polls every 500 ms until the UI sets a choice above none. The engine callback
                // stays blocked meanwhile, and with no answer the loop never ends.
                bool ende = false;
                while (!ende)
                {
                    Thread.Sleep(500);
                    // The choices map as follows: retry gives Retry, cancel gives Cancel, close
                    // gives Ok, and don't close gives Ignore.
                    if (_ViewModel.OnFilesInUseClose > OnFilesInUseClose.none)
                    {
                        switch (_ViewModel.OnFilesInUseClose)
                        {
                            case OnFilesInUseClose.retry:
                                args.Result = Result.Retry;
                                break;
                            case OnFilesInUseClose.cancel:
                                args.Result = Result.Cancel;
                                break;
                            case OnFilesInUseClose.filesInUseRadioClose:
                                args.Result = Result.Ok;
                                break;
                            case OnFilesInUseClose.filesInUseRadioDontClose:
                                args.Result = Result.Ignore;
                                break;
                        }
                        ende = true;
                    }
                }
                // Returns to the progress tab. A user cancel overrides the chosen result.
                _ViewModel.SelectedTab = 4;
                args.Result = _ViewModel.IsCancelled ? Result.Cancel : args.Result;
            }
            catch (Exception ex)
            {
                _ViewModel.LogAndSendEmbeddedError(ex.HResult, ex, (int)_hwndParent, true);
                // On an exception the engine is told to cancel, not to continue.
                args.Result = Result.Cancel;
            }
        }

        /// <summary>
        /// Shows the second field of MSI ActionStart messages as the current status text, skipping
        /// entries that are blank.
        /// </summary>
        protected override void OnExecuteMsiMessage(ExecuteMsiMessageEventArgs args)
        {
            try
            {
                if (args != null)
                {
                    // Only ActionStart messages with at least two data fields are used. Other
                    // message types only pass the cancel state through.
                    if (args.MessageType == InstallMessage.ActionStart && args.Data != null && args.Data.Count() > 1)
                    {
                        if (!string.IsNullOrWhiteSpace(args.Data[1]))
                        {
                            _ViewModel.Message = args.Data[1];
                        }
                    }
                }
                args.Result = (args.Result == Result.Cancel || _ViewModel.IsCancelled) ? Result.Cancel : Result.Ok;
            }
            catch (Exception ex)
            {
                _ViewModel.LogAndSendEmbeddedError(ex.HResult, ex, (int)_hwndParent, true);
                args.Result = Result.Cancel;
            }
        }

        /// <summary>
        /// Only logs and passes the cancel state through.
        /// </summary>
        protected override void OnExecutePatchTarget(ExecutePatchTargetEventArgs args)
        {
        	Engine.Log(LogLevel.Verbose, string.Format("OnExecutePatchTarget Result: {0}", args.Result.ToString()));
            args.Result = (args.Result == Result.Cancel || _ViewModel.IsCancelled) ? Result.Cancel : Result.Ok;
        }

        /// <summary>
        /// Sets the main progress text for the package about to run. The text uses its display name
        /// from the bundle data and the word "uninstalled" or "installed" depending on the current
        /// action.
        /// </summary>
        protected override void OnExecutePackageBegin(ExecutePackageBeginEventArgs args)
        {
            try
            {
                Engine.Log(LogLevel.Verbose, string.Format("OnExecutePackageBegin Result: {0}; PackageId: {1}; ShouldExecute: {2}", args.Result.ToString(), args.PackageId, args.ShouldExecute));
                // The message for this package is overwritten below when ShouldExecute is true.
                if (args.PackageId == "NetFx461Redist")
                {
                    _ViewModel.MainProgressMessage = Properties.Resources.message_installNetFramework;
                }

                BootstrapperApplicationData.ParseBundleFromXml(ApplicationData.Document.CreateNavigator());
                if (args.ShouldExecute)
                {
                    // Looks the package up in the cached BADxmlBundle. An id missing from the
                    // bundle data gives an empty message.
                    var package = Array.Find(BADxmlBundle.Packages, pkg => pkg.Id == args.PackageId);
                    _ViewModel.MainProgressMessage = package == null ? string.Empty : string.Format(Properties.Resources.progressMessage, package.DisplayName, _ViewModel.CurrentAction == CurrentAction.Uninstall ? Properties.Resources.uninstalled : Properties.Resources.installed);
                }

                // A user cancel stops the package before it runs.
                if (_ViewModel.IsCancelled)
                {
                    args.Result = Result.Cancel;
                }
            }
            catch (Exception ex)
            {
                _ViewModel.LogAndSendEmbeddedError(ex.HResult, ex, (int)_hwndParent, true);
                args.Result = Result.Cancel;
            }
        }

        /// <summary>
        /// Records an MSI error for any package status that IsError rejects and updates the text
        /// for the .NET redistributable package.
        /// </summary>
        protected override void OnExecutePackageComplete(ExecutePackageCompleteEventArgs args)
        {
            try
            {
                Engine.Log(LogLevel.Verbose, string.Format("OnExecutePackageComplete Result: {0}; Status: {1}", args.Result.ToString(),args.Status.ToString()));

                if (args.PackageId == "NetFx461Redist")
                {
                    _ViewModel.Message = Properties.Resources.message_installNetFramework_Complete;
                }
                // The whole event is serialized into the log, so the report sent later contains
                // the failing package's details.
                if (IsError(args.Status))
                {
                    _ViewModel.Log.Add("ExecutePackageCompleteEventArgs: " + RALDAVIK.Common.Helper.SerializeToJSON(args));
                    _ViewModel.SetErrorMessage(Properties.Resources.error_msi);
                }
                args.Result = (args.Result == Result.Cancel || _ViewModel.IsCancelled) ? Result.Cancel : Result.Ok;
            }
            catch (Exception ex)
            {
                _ViewModel.LogAndSendEmbeddedError(ex.HResult, ex, (int)_hwndParent, true);
            }
        }

        /// <summary>
        /// Updates package and overall progress, forwards it to an embedded parent, and passes
        /// cancel through. While IsWait is set, the engine thread is held in 500 ms sleeps, which
        /// pauses execution.
        /// </summary>
        protected override void OnExecuteProgress(ExecuteProgressEventArgs args)
        {
            try
            {
                while (_ViewModel.IsWait)
                {
                    Thread.Sleep(500);
                }
                // Shares the static lock with OnPlanComplete, so progress updates never run during
                // the Apply call.
                lock (_lock)
                {
                    // During an UpdateReplace launch, this process's single-instance mutex is
                    // released while package progress is at or below 50%. After that,
                    // IsSingleInstance in another process no longer finds it held here.
                    if (_ViewModel.launchaction == LaunchAction.UpdateReplace &&
                        args.ProgressPercentage <= 50)
                    {
                        mutex?.Dispose();
                    }

                    _ViewModel.PackageProgressPercentage = args.ProgressPercentage;
                    _ViewModel.BundleOverallPercentage = args.OverallPercentage;

                    // Embedded launches report progress to the parent process as well as to the
                    // view model.
                    if (Command.Display == Display.Embedded)
                    {
                        Engine.SendEmbeddedProgress(args.ProgressPercentage, args.OverallPercentage);
                    }
                    args.Result = (args.Result == Result.Cancel || _ViewModel.IsCancelled) ? Result.Cancel : Result.Ok;
                }
            }
            catch (Exception ex)
            {
                _ViewModel.LogAndSendEmbeddedError(ex.HResult, ex, (int)_hwndParent, true);
            }
        }

        /// <summary>
        /// Logs the start of caching and sets the status text.
        /// </summary>
        protected override void OnCacheAcquireBegin(CacheAcquireBeginEventArgs args)
        {
            try
            {
            	Engine.Log(LogLevel.Verbose, string.Format("OnCacheAcquireBegin Result: {0}, Operation: {1}, ID: {2}, Source: {3}",args.Result.ToString(), args.Operation.ToString(), args.PackageOrContainerId, args.Source));
                if (args.PackageOrContainerId == "NetFx461Redist" || args.PayloadId == "NetFx461Redist")
                {
                    _ViewModel.Message = Properties.Resources.message_downloadingNetFramework_Begin;
                }
                Engine.Log(LogLevel.Standard, "Cache Begin.");
                // Overwrites any text set above: "downloading" under UpdateReplace, "extracting"
                // otherwise.
                _ViewModel.Message = (_ViewModel.launchaction == LaunchAction.UpdateReplace) ? Properties.Resources.downloading : Properties.Resources.extracting;
                args.Result = (args.Result == Result.Cancel || _ViewModel.IsCancelled) ? Result.Cancel : Result.Ok;
            }
            catch (Exception ex)
            {
                _ViewModel.LogAndSendEmbeddedError(ex.HResult, ex, (int)_hwndParent, true);
            }
        }

        /// <summary>
        /// Logs the cache result and shows a completion text for the .NET redistributable.
        /// </summary>
        protected override void OnCacheAcquireComplete(CacheAcquireCompleteEventArgs args)
        {
            try
            {
                Engine.Log(LogLevel.Standard, "Cache complete.");
                Engine.Log(LogLevel.Standard, "CacheAcquireComplete event handler is called with Status " + args.Status + " and Result " + args.Result);
                if (args.PackageOrContainerId == "NetFx461Redist" || args.PayloadId == "NetFx461Redist")
                {
                    _ViewModel.Message = Properties.Resources.message_downloadingNetFramework_Complete;
                }
                args.Result = (args.Result == Result.Cancel || _ViewModel.IsCancelled) ? Result.Cancel : Result.Ok;
            }
            catch (Exception ex)
            {
                _ViewModel.LogAndSendEmbeddedError(ex.HResult, ex, (int)_hwndParent, true);
            }
        }

        /// <summary>
        /// Updates the cache progress bar. Under UpdateReplace it also shows the downloaded and
        /// total sizes in MB.
        /// </summary>
        protected override void OnCacheAcquireProgress(CacheAcquireProgressEventArgs args)
        {
            try
            {
                if (_ViewModel.launchaction == LaunchAction.UpdateReplace)
                {
                    // Progress and Total are byte counts, which FormatSizeMb turns into MB text.
                    SetDownloadProgressMessage(args.Progress, args.Total);
                }
                // The cache bar follows the overall percentage, not the per-payload bytes.
                _ViewModel.BundleCacheProgressBarValue = args.OverallPercentage;

                //Cancel the task manually
                args.Result = (args.Result == Result.Cancel || _ViewModel.IsCancelled) ? Result.Cancel : Result.Ok;
            }
            catch (Exception ex)
            {
                _ViewModel.LogAndSendEmbeddedError(ex.HResult, ex, (int)_hwndParent, true);
            }
        }

        /// <summary>
        /// Compares the update's version with the running bundle's version. An equal or older
        /// version cancels the update; a newer one is registered with the engine and announced
        /// through the view model and the UpdateAvailable variable.
        /// </summary>
        protected void OnDetectUpdate(object sender, DetectUpdateEventArgs args)
        {
            try
            {
            	Engine.Log(LogLevel.Verbose, string.Format("Potential update v{0} from '{1}'; current version: v{2}", args.Version, args.UpdateLocation, this._bundleVersion));
                //Check version
                if (args.Version <= this._bundleVersion)
                {
                    //Current
                    _updateState = UpdateState.Current;
                    // Cancel stops the engine from using this update.
                    args.Result = Result.Cancel;
                }
                else
                {
                    //Newer Version available
                    //args.UpdateSourcePath has to be overwritten for the next time...
                    Engine.SetUpdate(null, args.UpdateLocation, args.Size, UpdateHashType.None, null);
                    // The update is registered without a hash, using the location and size from
                    // the feed.
                    _updateState = UpdateState.Available;
                    _ViewModel.BundleUpdateAvailable = true;
                    SetVariable("UpdateAvailable", 1, VariableTyp.Numeric);
                    args.Result = Result.Ok;
                }
            }
            catch (Exception ex)
            {
                _ViewModel.LogAndSendEmbeddedError(ex.HResult, ex, (int)_hwndParent, true);
            }
        }
        /// <summary>
        /// Allows an update check only when it has not failed before, the action is not Uninstall,
        /// and the display is Full. In every other case the engine's result is left as it was.
        /// </summary>
        protected void OnDetectUpdateBegin(object sender, DetectUpdateBeginEventArgs e)
        {
            try
            {
            	Engine.Log(LogLevel.Verbose, string.Format("OnDetectUpdateBegin Result: {0}", e.Result.ToString()));
                // The Failed state stops the check here after OnDetectUpdateComplete has started
                // detection again.
                if (UpdateState.Failed != this._updateState)
                {
                    if (Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Uninstall != this._ViewModel.Bootstrapper.Command.Action)
                    {
                        if (Display.Full == this._ViewModel.Bootstrapper.Command.Display)
                        {
                            this._UpdateLocation = e.UpdateLocation;
                            this._updateState = UpdateState.Checking;
                            e.Result = Result.Ok;
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _ViewModel.LogAndSendEmbeddedError(ex.HResult, ex, (int)_hwndParent, true);
            }
        }

        /// <summary>
        /// Ends the update check. A failed check sets Failed and starts Detect again, and the
        /// Failed state keeps the repeated run from checking once more. Unfinished states are reset
        /// to Unknown, and an available update selects tab 1 while detection is still running.
        /// </summary>
        protected void OnDetectUpdateComplete(object sender, DetectUpdateCompleteEventArgs e)
        {
            try
            {
            	Engine.Log(LogLevel.Verbose, string.Format("OnDetectUpdateComplete Status: {0}", e.Status.ToString()));
				
                if (UpdateState.Failed != this._updateState)
                {
                    // Only a failing HRESULT leads to the repeated detection. A check that
                    // succeeds but finds nothing goes on below.
                    if (!Microsoft.Tools.WindowsInstallerXml.UX.Hresult.Succeeded(e.Status))
                    {
                        this._updateState = UpdateState.Failed;
                        this._ViewModel.Bootstrapper.Engine.Log(LogLevel.Verbose, string.Format("Failed to locate an update, status of 0x{0:X8}. Re-detecting with updates disabled.", e.Status));
                        this._ViewModel.Bootstrapper.Engine.Detect();
                        return;
                    }
                }
                // Initializing or Checking still set here means no update was reported, so the
                // state becomes Unknown. Uninstall always resets it.
                if (Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Uninstall == this._ViewModel.Bootstrapper.Command.Action || UpdateState.Initializing == this._updateState || UpdateState.Checking == this._updateState)
                {
                    this._updateState = UpdateState.Unknown;
                }
                // Tab 1 is selected only before OnDetectComplete has run, so the tab choice made
                // there is not overwritten.
                if (this._updateState == UpdateState.Available && !this._detectCompleted)
                {
                    this._ViewModel.SelectedTab = 1;
                }
            }
            catch (Exception ex)
            {
                _ViewModel.LogAndSendEmbeddedError(ex.HResult, ex, (int)_hwndParent, true);
            }
        }

        /// <summary>
        /// Every engine error is shown in the UI, forwarded with its UI hint to an embedded parent,
        /// and answered with Cancel, so the failing operation never retries or ignores.
        /// </summary>
        protected override void OnError(ErrorEventArgs args)
        {
            try
            {
            	Engine.Log(LogLevel.Verbose, string.Format("OnError Result: {0}; ErrorMessage: {1}; ErrorCode: {2}", args.Result.ToString(), args.ErrorMessage, args.ErrorCode));
                base.OnError(args);
                _ViewModel.SetErrorMessage(args.ErrorMessage);

                if (Command.Display == Display.Embedded)
                {
                    Engine.SendEmbeddedError(args.ErrorCode, args.ErrorMessage, args.UIHint);
                }

                // Cancel is set after the base handler runs, overriding whatever result the base
                // handler chose.
                args.Result = Result.Cancel;
            }
            catch (Exception ex)
            {
                _ViewModel.LogAndSendEmbeddedError(ex.HResult, ex, (int)_hwndParent, true);
                args.Result = Result.Cancel;
            }
        }

        /// <summary>
        /// Passes the cancel state through and forwards overall progress to an embedded parent.
        /// Unlike OnExecuteProgress, it takes no lock and does not wait on IsWait.
        /// </summary>
        protected override void OnProgress(ProgressEventArgs args)
        {
            try
            {
                args.Result = (args.Result == Result.Cancel || _ViewModel.IsCancelled) ? Result.Cancel : Result.Ok;
                if (Command.Display == Display.Embedded)
                {
                    Engine.SendEmbeddedProgress(args.ProgressPercentage, args.OverallPercentage);
                }
            }
            catch (Exception ex)
            {
                _ViewModel.LogAndSendEmbeddedError(ex.HResult, ex, (int)_hwndParent, true);
                args.Result = Result.Cancel;
            }
        }

        /// <summary>
        /// Treats only the three listed status codes as success; every other value counts as an
        /// error. OnApplyComplete and OnExecutePackageComplete use it to decide whether to show the
        /// MSI error.
        /// </summary>
        private bool IsError(int status)
        {
            switch (status)
            {
                case 0:
                case 3010:
                case -2147185721:
                    return false;
            }
            return true;
        }
        #endregion BootstrapperBA Interface
        
        #region IDisposable Support
        /// <summary>
        /// Makes Dispose run only once, so the mutex is disposed at most once.
        /// </summary>
        private bool disposedValue = false;
        
        /// <summary>
        /// Parsed from ApplicationData the first time it is read and cached afterwards.
        /// OnResolveSource and OnExecutePackageBegin search its Packages by id.
        /// </summary>
        public BootstrapperApplicationData.Bundle BADxmlBundle
        {
            get { return this._BADxmlBundle ?? (this._BADxmlBundle = BootstrapperApplicationData.ParseBundleFromXml(ApplicationData.Document.CreateNavigator())); }
        }

        private BootstrapperApplicationData.Bundle _BADxmlBundle;
        /// <summary>
        /// Static, so all instances share the same lock between planning and progress.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Namespace of the bootstrapper application data root. ApplicationData needs it to find
        /// the root element.
        /// </summary>
        private XNamespace ManifestNamespace = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";

        /// <summary>
        /// Disposes the single-instance mutex only when called from Dispose(true). It may already
        /// be disposed by OnExecuteProgress, and the null-conditional call handles a mutex that was
        /// never created.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    mutex?.Dispose();
                }
                disposedValue = true;
            }
        }

        /// <summary>
        /// Runs the disposal once and suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
