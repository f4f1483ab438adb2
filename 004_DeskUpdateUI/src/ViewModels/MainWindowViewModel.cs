/*
 * Drives the main window as a Caliburn.Micro conductor that shows one panel view model at a time
 * and moves between them. The constructor starts reading system information without waiting for
 * it. Init awaits that read, fills the product caption and link, and chooses the first panel.
 * Panels are built through factories looked up by their concrete type. Every activated panel's
 * Finished event routes back to PanelFinished, which maps the finishing panel and its command to
 * the next panel, a reboot request, or closing the window. Init, IsConfigButtonVisible and
 * CheckProposeInstalled all read the same system information task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using DeskUpdate.UI.Properties;
using DeskUpdate.UI.ViewModels.Factories;
using DeskUpdate.UI.ViewModels.Panels;
using DeskUpdate.UI.ViewModels.Panels.InstallationProgress;
using DeskUpdate.UI.ViewModels.Panels.InstallationResult;
using DeskUpdate.UI.ViewModels.Panels.PendingOperation;
using DeskUpdate.UI.ViewModels.Panels.ScanProgress;
using DeskUpdate.UI.ViewModels.Panels.ScanResult;
using DeskUpdate.UI.ViewModels.Panels.SelfUpdate;
using DeskUpdate.UI.ViewModels.Panels.Start;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Abstractions.Factories;
using Cyronor.Base.Abstractions.Panels;
using Cyronor.Base.DataModel;
using Cyronor.Base.Errors;
using Microsoft.Extensions.Logging;

namespace DeskUpdate.UI.ViewModels
{
    /// <summary>
    /// Startup choice taken from the command line by CheckCommandLine; it stays None when no
    /// recognised switch is given or when Init never reads the command line.
    /// </summary>
    public enum StartupAction
    {
        None,
        StartScanWeb,
        ShowConfigDialog
    }
    
	public sealed class MainWindowViewModel : Conductor<PanelViewModelBase>
    {
        /// <summary>
        /// Keyed by each factory's runtime type, so GetFactory finds a factory only by its exact
        /// concrete class, not by an interface or base type.
        /// </summary>
        private readonly Dictionary<Type, IPanelFactory> _panelFactories;
        private readonly IDataAccessSelector _dataAccessSelector;
        private readonly IRebootManager _rebootManager;
        private readonly IWindowManager _windowManager;
        private readonly Version _productVersion;
        private readonly ConfigDialogViewModelFactory _configDialogViewModelFactory;
        private readonly bool _isWebUpdateAllowed;
        /// <summary>
        /// Started in the constructor and shared: Init awaits it, while IsConfigButtonVisible and
        /// CheckProposeInstalled read Result, which blocks until the task completes.
        /// </summary>
        private readonly Task<SystemInformationEx> _product;
        private readonly ILogger<MainWindowViewModel> _log;
        private readonly About.AboutDialogViewModel _aboutDialogViewModel;
        private readonly ITaskSchedulerManager _taskSchedulerManager;
        private readonly ProposeInstalled.ProposeInstalledDialogViewModel _proposeInstalledDialogViewModel;

        public MainWindowViewModel(
            ISystemAccess systemAccess,
            IEnumerable<IPanelFactory> panelFactories,
            IDataAccessSelector dataAccessSelector,
            IRebootManager rebootManager,
            ILogger<MainWindowViewModel> log,
            bool webUpdateAllowed,
            IWindowManager windowManager,
            Version productVersion,
            ConfigDialogViewModelFactory configDialogViewModelFactory,
            About.AboutDialogViewModel aboutDialogViewModel,
            ITaskSchedulerManager taskSchedulerManager,
            ProposeInstalled.ProposeInstalledDialogViewModel proposeInstalledDialogViewModel)
        {
            // Not awaited here, since a constructor cannot await; the read runs on while the
            // window is built.
            _product = systemAccess.ReadSystemInformation();
            // ToDictionary throws ArgumentException if two injected factories have the same
            // runtime type.
            _panelFactories = panelFactories.ToDictionary(it => it.GetType(), it => it);
            _dataAccessSelector = dataAccessSelector;
            _rebootManager = rebootManager;
            _log = log;
            _isWebUpdateAllowed = webUpdateAllowed;
            _windowManager = windowManager;
            _productVersion = productVersion;
            _aboutDialogViewModel = aboutDialogViewModel;
            _configDialogViewModelFactory = configDialogViewModelFactory;
            _taskSchedulerManager = taskSchedulerManager;
            _proposeInstalledDialogViewModel = proposeInstalledDialogViewModel;
            // Falls back to an empty title when the resource string is missing.
            DisplayName = Resources.ApplicationTitle ?? "";
        }

        /// <summary>
        /// Picks the first panel: pending operation, then a scan requested on the command line,
        /// then the offer of the installed variant, otherwise the start panel.
        /// </summary>
        public async Task Init()
        {
            // Two-letter code of the UI culture, for example "de" for a German UI, appended to
            // either link as the language parameter.
            var language = System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

            var product = await _product;
            if (product != null)
            {
                var serialNumber = product.SerialNumber;
                IdentifiedProductTag = Resources.MainWindow_IdentifiedProduct;
                IdentifiedProduct = product.MarketingName + " (" + serialNumber + ")";
                // The serial number is escaped for use in the link, and OS adds an
                // operating-system parameter only for known codes, so a product with OS "W10" gets
                // "&os=WIN10" before "&lng=".
                SerialNumber = "http://downloads.example/crosslink.asp?idnr=" + Uri.EscapeUriString(serialNumber) +
                               OS(product.OS) + "&lng=" + language;
                // A pending operation takes precedence over any command-line switch; in that case
                // the command line is not read at all.
                if (product.IsOperationPending)
                {
                    ActivatePanel(GetFactory<PendingOperationPanelViewModelFactory>().Create());
                }
                else
                {
                    CheckCommandLine();
                    // A web scan starts only when it is both requested and permitted; otherwise
                    // the flow falls through to the propose-installed offer or the start panel.
                    if (StartupAction == StartupAction.StartScanWeb && _isWebUpdateAllowed)
                    {
                        // Selects the first non-local source; First throws
                        // InvalidOperationException when every source entry is local.
                        _dataAccessSelector.SetAccess(_dataAccessSelector.SourceEntries.First(it => !it.IsLocal));
                        ActivatePanel(GetFactory<ScanProgressPanelViewModelFactory>()
                            .Create(_dataAccessSelector.DataAccess));
                    }
                    else
                    {
                        if (StartupAction == StartupAction.StartScanWeb)
                        {
                            _log.LogWarning("StartupAction was StartScanWeb, but web update is not allowed.");
                        }

                        // CheckProposeInstalled activates the self-update progress panel itself
                        // when it returns true, so the start panel is shown only when it returns
                        // false.
                        if (!CheckProposeInstalled())
                        {
                            ActivatePanel(GetFactory<StartPanelViewModelFactory>().Create());
                        }
                    }
                }
            }
            else
            {
                // Without system information the window shows a generic caption and a link without
                // serial number or OS, and starts at the start panel.
                IdentifiedProductTag = Resources.MainWindow_IdentifiedProduct;
                IdentifiedProduct = "Unknown device";
                SerialNumber = "http://downloads.example/download/index.asp?lng=" + language;
                ActivatePanel(GetFactory<StartPanelViewModelFactory>().Create());
            }
        }

        private T GetFactory<T>()
            where T : class, IPanelFactory
        {
            // Because keys are runtime types, any entry found under typeof(T) is already a T, so
            // the pattern match succeeds whenever the lookup does.
            if (_panelFactories.TryGetValue(typeof(T), out var result) && result is T value)
            {
                return value;
            }

            // This should never happen, because the panel classes are only constructed here!
            throw ErrorCodes.InternalError("Unknown panel factory " + typeof(T).Name);
        }

        /// <summary>
        /// Only the first argument can request a web scan, while /settings may appear anywhere.
        /// /settings is checked later, so with both present StartupAction ends as ShowConfigDialog.
        /// Comparisons ignore case, so "/STARTSCANWEB" also matches.
        /// </summary>
        private void CheckCommandLine()
        {
            _log.LogDebug("Command line: " + Environment.CommandLine);
            // Skip(1) drops the program path that GetCommandLineArgs puts first.
            var args = Environment.GetCommandLineArgs().Skip(1).ToList();
            if (args.Count > 0)
            {
                if (args[0].Equals("/startscanweb", StringComparison.OrdinalIgnoreCase))
                {
                    StartupAction = StartupAction.StartScanWeb;
                }

                if (args.Any(x => x.Equals("/settings", StringComparison.OrdinalIgnoreCase)))
                {
                    if (args.Any(x => x.Equals("/setscheduledefault", StringComparison.OrdinalIgnoreCase)))
                    {
                        // /setscheduledefault takes effect only together with /settings; it writes
                        // a weekly interval with true as the second argument.
                        _taskSchedulerManager.Write(AutoUpdateCheckInterval.Weekly ,true);
                    }
                    
                    StartupAction = StartupAction.ShowConfigDialog;
                }
            }
        }

        public string IdentifiedProduct { get; private set; }
        public string IdentifiedProductTag { get; private set; }
        public string SerialNumber { get; private set; }

        public bool UpToDateAfterInstallation { get; private set; }

        /// <summary>
        /// Forces the closing without asking if the closing is allowed.
        /// </summary>
        public bool ForceClose { get; internal set; }

        /// <summary>
        /// Blocks on the system information task; without system information it is hidden.
        /// </summary>
        public bool IsConfigButtonVisible => _product.Result?.IsInstalled == true;

        public StartupAction StartupAction { get; private set; }

        /// <summary>
        /// Hooks Finished before activation, so every panel reports back through PanelFinished, and
        /// once only, also when a shared panel is activated again.
        /// </summary>
        private void ActivatePanel(PanelViewModelBase panelViewModelBase)
        {
            panelViewModelBase.Finished -= PanelFinished;
            panelViewModelBase.Finished += PanelFinished;
            // Conductor<T> keeps a single active item, so this replaces the panel shown before.
            ActivateItem(panelViewModelBase);
        }

        /// <summary>
        /// Works as a state machine keyed first on the finishing panel's type and then on its
        /// command. A command not listed for that panel does nothing and leaves the current panel
        /// active.
        /// </summary>
        private void PanelFinished(PanelViewModelBase source, PanelCommand panelCommand)
        {
            switch (source)
            {
                case StartPanelViewModel _:
                    // The command from the start panel is not inspected, so the start panel always
                    // leads to a scan using whatever data access is currently selected.
                    ActivatePanel(GetFactory<ScanProgressPanelViewModelFactory>().Create(
                        _dataAccessSelector.DataAccess));
                    break;
                
                case PendingOperationPanelViewModel _:
                    // Cancel returns to the start panel; any other command continues with a scan.
                    if (panelCommand is CancelCommand)
                    {
                        ActivatePanel(GetFactory<StartPanelViewModelFactory>().Create());
                    }
                    else
                    {
                        ActivatePanel(GetFactory<ScanProgressPanelViewModelFactory>().Create(
                            _dataAccessSelector.DataAccess));
                    }

                    break;
                
                case ScanProgressPanelViewModel _:
                    switch (panelCommand)
                    {
                        case CancelCommand _:
                            ActivatePanel(GetFactory<StartPanelViewModelFactory>().Create());
                            break;

                        case ShowSelfUpdatePanelCommand selfUpdate:
                            ActivatePanel(GetFactory<SelfUpdatePanelViewModelFactory>()
                                .Create(selfUpdate.CurrentVersion, selfUpdate.TargetVersion));
                            break;

                        case ShowScanResultBasicPanelCommand showBasicResult:
                            ActivatePanel(GetFactory<ScanResultBasicPanelViewModelFactory>()
                                .Create(showBasicResult.InstallablePackages));
                            break;
                        
                        case ShowUpToDatePanelCommand _:
                            // An up-to-date system reuses the reboot panel with NoReboot as its
                            // status, so confirming it only closes the window.
                            ActivatePanel(GetFactory<RebootPanelViewModelFactory>().Create(MethodResult.NoReboot));
                            break;
                    }
                    break;
                
                case SelfUpdatePanelViewModel _:
                    switch (panelCommand)
                    {
                        case StartSelfUpdateCommand startSelfUpdate:
                            ActivatePanel(GetFactory<SelfUpdateProgressPanelViewModelFactory>()
                                .Create(startSelfUpdate.Version));
                            break;

                        case TerminateCommand _:
                            TryClose();
                            break;
                    }
                    break;
                
                case ScanResultBasicPanelViewModel _:
                    switch (panelCommand)
                    {
                        case ShowScanResultAdvancedPanelCommand showAdvanced:
                            ActivatePanel(GetFactory<ScanResultAdvancedPanelViewModelFactory>()
                                .Create(showAdvanced.InstallablePackages));
                            break;
                        
                        case StartInstallationCommand start:
                            // The installation panel receives this view model as well as the
                            // packages chosen on the result panel.
                            ActivatePanel(GetFactory<InstallationProgressPanelViewModelFactory>()
                                .Create(this, start.PackagesToInstall));
                            break;
                    }
                    break;
                case ScanResultAdvancedPanelViewModel _:
                    switch (panelCommand)
                    {
                        // The basic and advanced result panels switch back and forth, handing the
                        // installable packages along.
                        case ShowScanResultBasicPanelCommand showBasic:
                            ActivatePanel(GetFactory<ScanResultBasicPanelViewModelFactory>()
                                .Create(showBasic.InstallablePackages));
                            break;
                        
                        case StartInstallationCommand start:
                            ActivatePanel(GetFactory<InstallationProgressPanelViewModelFactory>()
                                .Create(this, start.PackagesToInstall));
                            break;
                    }
                    break;
                case InstallationProgressPanelViewModel _:
                    switch (panelCommand)
                    {
                        case CancelCommand _:
                            ActivatePanel(GetFactory<StartPanelViewModelFactory>().Create());
                            break;

                        case ShowRebootPanelCommand showReboot:
                            // Shutdown after installation takes precedence and passes false to
                            // HandleReboot. A required reboot is started directly only when
                            // allowed, passing true. In both cases the window closes at once; any
                            // other combination shows the reboot panel with the reported status.
                            if (showReboot.ShutdownAfterInstallation)
                            {
                                _rebootManager.HandleReboot(false);
                                TryClose();
                            }
                            else if (showReboot.IsRebootAllowed &&
                                     showReboot.RebootStatus == MethodResult.RebootRequired)
                            {
                                _rebootManager.HandleReboot(true);
                                TryClose();
                            }
                            else
                            {
                                ActivatePanel(GetFactory<RebootPanelViewModelFactory>()
                                    .Create(showReboot.RebootStatus));
                            }

                            break;
                    }
                    break;
                    
                case RebootPanelViewModel _:
                    switch (panelCommand)
                    {
                        case RebootCommand reboot:
                            // NoReboot only closes the window, RebootRequired passes true, and
                            // every other result passes false before the window closes.
                            switch (reboot.MethodResult)
                            {
                                case MethodResult.NoReboot:
                                    // nothing to do
                                    break;

                                case MethodResult.RebootRequired:
                                    _rebootManager.HandleReboot(true);
                                    break;

                                default:
                                    _rebootManager.HandleReboot(false);
                                    break;
                            }

                            TryClose();
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// ForceClose skips the active panel's check; with no active panel the window may close.
        /// </summary>
        public override void CanClose(Action<bool> callback)
        {
            if (ForceClose || ActiveItem == null)
            {
                callback(true);
            }
            else
            {
                ActiveItem.CanClose(callback);
            }
        }

        public void OpenAbout()
        {
            // The same About view model instance is shown every time the dialog opens.
            _windowManager.ShowDialog(_aboutDialogViewModel);
        }

        private bool _canOpenConfig = true;
        public bool CanOpenConfig
        {
            get => _canOpenConfig;
            set {
                _canOpenConfig = value;
                // Raises change notification so Caliburn's guard convention re-evaluates whether
                // OpenConfig is enabled.
                NotifyOfPropertyChange(nameof(CanOpenConfig));
            }
        }
        public void OpenConfig()
        {
            // A new config view model is created on every call, unlike the shared About view
            // model.
            var configDialogViewModel = _configDialogViewModelFactory.Create();
            _windowManager.ShowDialog(configDialogViewModel);
        }

        public bool CheckProposeInstalled()
        {
            // Offers the installed variant only when the current source is not local, the system
            // reports the product as installed, and the stored setting still allows asking. When
            // called from Init, Result does not block, because Init has already awaited the task.
            if (_dataAccessSelector.DataAccessType != DataAccessType.Local && _product.Result?.IsInstalled == true && _proposeInstalledDialogViewModel.CanAsk)
            {
                // ShowDialog returns a nullable bool; only an explicit true, as set by the
                // dialog's Yes, continues.
                if (_windowManager.ShowDialog(_proposeInstalledDialogViewModel) == true)
                {
                    // Run off the UI thread's context: the query's continuations would otherwise wait
                    // for the thread that this call blocks.
                    var version = Task.Run(() =>
                        _dataAccessSelector.DataAccess.QueryForDeskUpdateVersionAsync(_productVersion.ToString())).GetAwaiter().GetResult();
                    // The queried version goes to the self-update progress panel, and true tells
                    // Init not to show the start panel.
                    ActivatePanel(GetFactory<SelfUpdateProgressPanelViewModelFactory>().Create(version));
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Maps an OS code, ignoring case, to a link parameter: "W7" gives "&amp;os=WIN7", "w10"
        /// gives "&amp;os=WIN10", and anything else gives an empty string.
        /// </summary>
        internal static string OS(string os)
        {
            return os.ToLower() switch
            {
                "w7" => "&os=WIN7",
                "w10" => "&os=WIN10",
                _ => ""
            };
        }
    }
}
