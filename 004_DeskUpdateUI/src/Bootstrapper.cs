/*
 * Starts the WPF application: the constructor loads configuration, applies the configured culture,
 * creates the static Serilog logger and then calls base.Initialize(), which makes Caliburn.Micro
 * run Configure. Configure registers every service, view model, panel factory and data source in
 * an Autofac container. The lambdas it registers read the readonly fields from the constructor
 * each time they run, so the constructor must finish those fields before the container is used.
 * Once the container is built, GetInstance and GetAllInstances answer the framework's lookups, and
 * OnStartup shows the launcher resolved through them.
 */
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Caliburn.Micro;
using Cyronor.Base;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Abstractions.Factories;
using Cyronor.Base.CommonConfiguration;
using Cyronor.Base.DataAdapter;
using Cyronor.Base.Tools;
using Cyronor.Hardware;
using Cyronor.Installer;
using Cyronor.LocalData;
using Cyronor.Methods;
using Cyronor.Methods.Conditions;
using Cyronor.Methods.Conditions.Conditions;
using Cyronor.RemoteData;
using DeskUpdate.UI.Helper;
using DeskUpdate.UI.ViewModels;
using DeskUpdate.UI.ViewModels.About;
using DeskUpdate.UI.ViewModels.Config;
using DeskUpdate.UI.ViewModels.Factories;
using DeskUpdate.UI.ViewModels.Launcher;
using DeskUpdate.UI.ViewModels.Panels.ScanProgress;
using DeskUpdate.UI.ViewModels.Panels.SelfUpdate;
using DeskUpdate.UI.ViewModels.ProposeInstalled;
using DeskUpdate.UI.ViewModels.TermsOfService;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Settings.Configuration;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace DeskUpdate.UI
{
    public class Bootstrapper : BootstrapperBase
    {
        /// <summary>
        /// Options bound from the DUCMD configuration section. Configure reads them both directly
        /// and inside registration lambdas, so they stay fixed for the whole run.
        /// </summary>
        private readonly CommonOptions _commonOptions;
        /// <summary>
        /// Culture picked once in the constructor. It is applied to the threads and to WPF, and
        /// Configure registers it as a singleton instance.
        /// </summary>
        private readonly CultureInfo _culture;
        /// <summary>
        /// Stays null until Configure reaches builder.Build(). Any GetInstance or GetAllInstances
        /// call made before then cannot resolve anything.
        /// </summary>
        private IContainer _container;
        /// <summary>
        /// Worked out from _appFolder and handed to every ToolRunner the container creates.
        /// </summary>
        private readonly string _toolsFolder;
        /// <summary>
        /// Directory of this assembly's file. DriverInstaller, TaskSchedulerManager,
        /// ConfigDialogViewModelFactory and AutomaticUpdateCheck all receive it.
        /// </summary>
        private readonly string _appFolder;
        /// <summary>
        /// Folder under CommonApplicationData. The constructor creates it if missing, and
        /// AutomaticUpdateCheck keeps its webstatus.dat file here.
        /// </summary>
        private readonly string _commonAppData;
        /// <summary>
        /// Fallback configuration values handed to CommonConfiguration.Build. Keys use the
        /// colon-separated Microsoft.Extensions.Configuration path form, where a numeric segment
        /// such as 0 addresses the first element of an array section. The Serilog keys configure
        /// one file sink, and the DUCMD keys seed the section that becomes _commonOptions.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> DefaultConfiguration = new Dictionary<string, string>
        {
            { "Serilog:MinimumLevel", "Information" }, //Verbose --> Trace; Information
            { "Serilog:WriteTo:0:Name", "File" }, //File --> need Serilog.Sinks.File ; Console --> Error Serilog.Sinks.Console
            { $@"Serilog:WriteTo:0:Args:path", @"%LOCALAPPDATA%\Pelvitia\DeskUpdate\Logs\DuCmd.log" },
            { "Serilog:Enrich:0", "FromLogContext" },
            { "DUCMD:Web", "true" },
            { "DUCMD:RemoteDataSources:0:ServerUri", @"https://update-server.example:4713/.." },
            { "DUCMD:RemoteDataSources:0:Enabled", "true" },
            { "DUCMD:DebugDb", null },
            { "DUCMD:Proxy:ProxyType", "WINDOWS"},
            { "DUCMD:StateFileName", @"%LOCALAPPDATA%\Pelvitia\DeskUpdate\state.json" }


        };

        #region c'tor

        /// <summary>
        /// Bootstrapper configures the IoC-Container.
        /// </summary>
        public Bootstrapper() : base(true)
        {
            // Every step below sets state that Configure depends on. A failure is shown in a
            // message box and not rethrown, so any fields after the failing step keep their
            // defaults and base.Initialize() is skipped.
            try
            {
                // Assembly.Location can give a path whose directory is null. In that case the
                // hard-coded folder is used, so _appFolder is never null.
                _appFolder = Path.GetDirectoryName(Assembly.GetAssembly(typeof(Bootstrapper)).Location) ?? @"C:\DESKUPDATE";
                // Combines CommonApplicationData with a fixed relative path. The result is shared
                // by every user of the machine.
                _commonAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Pelvitia\DeskUpdate");
                // Directory.CreateDirectory already does nothing for an existing folder. The check
                // only skips that call.
                if (!Directory.Exists(_commonAppData))
                {
                    Directory.CreateDirectory(_commonAppData);
                }
                // Depends on _appFolder, so it must follow the line that sets it.
                _toolsFolder = ToolRunner.CalculateToolsDirectory(_appFolder);
                //tell TSF where we are
                Environment.SetEnvironmentVariable("DU_APPFOLDER", _appFolder);

                // Everything after this reads from the resulting configuration. The Serilog setup
                // uses the whole of it and the options use only the DUCMD section.
                var configuration = CommonConfiguration.Build("DUUI", DefaultConfiguration);

                // Culture, Web, Proxy, LocalDataSources and the other options used later are all
                // read from this one object.
                _commonOptions = CommonConfiguration.GetOptions<CommonOptions>(configuration.GetSection("DUCMD"));

                // A null or empty Culture keeps the culture the process started with. A name such
                // as de-DE is looked up instead, and an unknown name makes GetCultureInfo throw
                // CultureNotFoundException, which lands in the catch below.
                _culture = string.IsNullOrEmpty(_commonOptions.Culture)
                               ? CultureInfo.CurrentCulture
                               : CultureInfo.GetCultureInfo(_commonOptions.Culture);



                // The first two assignments cover the UI thread that is running now. The two
                // defaults cover threads created later, so formatting stays the same on background
                // work.
                Thread.CurrentThread.CurrentCulture = _culture;
                Thread.CurrentThread.CurrentUICulture = _culture;
                CultureInfo.DefaultThreadCurrentCulture = _culture;
                CultureInfo.DefaultThreadCurrentUICulture = _culture;

                // Log.Logger is static, and Configure and GetInstance log through it. It must
                // exist before base.Initialize() runs.
                Log.Logger = new LoggerConfiguration()
                    .ReadFrom.Configuration(configuration)
                    .CreateLogger();
                Log.Logger.Information("********************************************************************************");
                Log.Logger.Information("*                     STARTING DESKUPDATE                                      *");
                Log.Logger.Information("********************************************************************************");


                // Logged after the logger exists, so the chosen culture name reaches the log file.
                Log.Logger.Information("Current culture : " + _culture.Name);

                //proper binding in xaml with {Binding Path=property, Converter={StaticResource StringFormatConverter}} as in ScanProgressView.xaml
                //now all controls are in correct culture
                //see https://stackoverflow.com/questions/20761096/globalization-only-make-controls-in-current-culture
                FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(System.Windows.Markup.XmlLanguage.GetLanguage(_culture.Name)));



                // In Caliburn.Micro this call leads to Configure. It comes last so that options,
                // culture, folders and logger are ready for the registrations.
                base.Initialize();
            }
            catch (Exception e)
            {
                // The exception is not rethrown, so startup continues with whatever was set before
                // the failure.
                MessageBox.Show(e.Message, "ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion c'tor

        #region Events

        /// <summary>
        /// Start your app using the DisplayRootViewFor method.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            // Runs when the application's Startup event fires, which happens after Configure has
            // built the container.
            Log.Logger.Debug("Showing splash screen.");
            // Caliburn.Micro resolves LauncherViewModel through GetInstance. It is a singleton
            // whose constructor pulls in MainWindowViewModel and, through it, most of the object
            // graph.
            DisplayRootViewFor<LauncherViewModel>();
        }

        #endregion Events

        #region Overrides

        /// <summary>
        /// Registration order mostly does not matter, because each lambda runs only when its
        /// service is first resolved. Registrations without SingleInstance create a new object on
        /// every resolve. Services registered several times, such as IPanelFactory, are collected
        /// when an IEnumerable of them is resolved.
        /// </summary>
        protected override void Configure()
        {
            try
            {
                // Debug level only shows up if the configured MinimumLevel is lowered from the
                // default Information.
                Log.Logger.Debug("Starting configuration ...");

                // The ServiceCollection only carries the Microsoft logging setup. Populate copies
                // it into the Autofac builder, so every ILogger<T> resolved below comes from
                // Serilog.
                var builder = new ContainerBuilder();
                var services = new ServiceCollection();

                //setup logging services
                services.AddLogging(loggingBuilder => loggingBuilder.AddSerilog(dispose: true));

                //setup autofac
                builder.Populate(services);
                //register TermsOfServiceDialogViewModelFactory
                var tmpFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                // Registered by its concrete type, so LicenseChecker and HighEncryptionLogReader
                // must resolve TermsOfServiceDialogViewModelFactory itself rather than an
                // interface.
                builder.Register(ctx => new TermsOfServiceDialogViewModelFactory(ctx.Resolve<ILogger<TermsOfServiceDialogViewModel>>(), ctx.Resolve<ISystemAccess>())).AsSelf().SingleInstance();

                // Has no SingleInstance, so each consumer, including every FileSystem and
                // LocalPackageFinder, gets its own DuFileFactory.
                builder.Register(ctx => new DuFileFactory(ctx.Resolve<ILogger<DuFile>>())).As<IDuFileFactory>();
                // A single shared dialog view model, handed to MainWindowViewModel.
                builder.Register(ctx => new ProposeInstalledDialogViewModel(ctx.Resolve<ILogger<ProposeInstalledDialogViewModel>>())).AsSelf().SingleInstance();

                builder.Register(ctx => new CertificateReader()).As<ICertificateReader>().SingleInstance();
                // The WaitOnError value is clamped to at least 1. For example, 0 or -3 becomes 1,
                // while 5 stays 5.
                builder.Register(ctx => new PackageValidator(ctx.Resolve<ILogger<PackageValidator>>(), ctx.Resolve<ICertificateReader>(), ctx.Resolve<ISleeper>(), Math.Max(_commonOptions.WaitOnError, 1))).As<IPackageValidator>().SingleInstance();


                // The culture instance is shared, so anything that resolves CultureInfo gets
                // _culture.
                builder.RegisterInstance(_culture).AsSelf();
                // Scans the assembly that holds AndCondition and registers every type assignable
                // to ISimpleCondition. SimpleConditionBuilder receives all of them as
                // IEnumerable<ISimpleCondition>.
                builder.RegisterAssemblyTypes(Assembly.GetAssembly(typeof(AndCondition))).Where(x => x.IsAssignableTo<ISimpleCondition>()).As<ISimpleCondition>();


                // One progress factory instance is shared by DirectoryResolver, PackageLoader and
                // SelfUpdateProgressPanelViewModelFactory.
                builder.RegisterInstance(new AsyncProgressFactory(new LogEventPublisher())).As<IAsyncProgressFactory>();

                // IDataAccessSelector is registered further down. This still works because the
                // lambda only runs once the container is built.
                builder.Register(ctx => new DirectoryResolver(ctx.Resolve<IDataAccessSelector>(), ctx.Resolve<IPackageExtractor>(), ctx.Resolve<IAsyncProgressFactory>()))
                       .As<IDirectoryResolver>().SingleInstance();


                // The IgnoreBattery option is fixed here. Every Installer shares this one reader.
                builder.Register(ctx => new BatteryStatusReader(_commonOptions.IgnoreBattery)).As<IBatteryStatusReader>().SingleInstance();
                //Abstractions
                builder.Register(ctx => new Cyronor.Installer.Installer(ctx.Resolve<ILogger<Cyronor.Installer.Installer>>(), ctx.Resolve<IBatteryStatusReader>())).As<IInstaller>();

                // A singleton built on IInstaller. The single Installer it receives at its first
                // resolve is kept for the rest of the run.
                builder.Register(ctx => new PrepareAndInstall(ctx.Resolve<IDirectoryResolver>(), ctx.Resolve<IInstaller>())).As<IPrepareAndInstall>().SingleInstance();

                // Both registrations create a new object per resolve.
                builder.Register(ctx => new ArchiveExtractor()).As<IArchiveExtractor>();
                // tmpFolder is computed once per Configure call as a new GUID subfolder of the
                // temp path, so every WorkingDirectoryFactory in this run uses the same root.
                builder.Register(ctx => new WorkingDirectoryFactory(tmpFolder)).As<IWorkingDirectoryFactory>();

                // Has no SingleInstance, so each PackageExtractor gets its own FileSystem,
                // WorkingDirectoryFactory and ArchiveExtractor, and shares the singleton validator
                // and sleeper.
                builder.Register(ctx => new PackageExtractor(ctx.Resolve<ILogger<PackageExtractor>>(), ctx.Resolve<IFileSystem>(), ctx.Resolve<IWorkingDirectoryFactory>(), ctx.Resolve<IArchiveExtractor>(), ctx.Resolve<IPackageValidator>(), ctx.Resolve<ISleeper>())).As<IPackageExtractor>();

                // Takes the same three dependencies as DirectoryResolver but is created per
                // resolve.
                builder.Register(ctx => new PackageLoader(ctx.Resolve<IDataAccessSelector>(), ctx.Resolve<IPackageExtractor>(), ctx.Resolve<IAsyncProgressFactory>())).As<IPackageLoader>();

                // ProcessHelper is shared by ToolRunner, DriverInstaller, Wmic, DeskFlashManager
                // and the config and self-update factories.
                builder.Register(ctx => new ProcessHelper(ctx.Resolve<IFileFinder>())).As<IProcessHelper>().SingleInstance();
                // Uses the tools folder worked out in the constructor.
                builder.Register(ctx => new ToolRunner(ctx.Resolve<IProcessHelper>(), _toolsFolder)).As<IToolRunner>().SingleInstance();

                // Passes the UseCompatibleIds option through unchanged.
                builder.Register(ctx => new HardwareScanner(ctx.Resolve<ILogger<HardwareScanner>>(), ctx.Resolve<ISystemAccess>(), _commonOptions.UseCompatibleIds)).As<IHardwareScanner>().SingleInstance();
                // Written with its full name so it stays apart from the other FileSystem type
                // names in scope.
                builder.Register(ctx => new Cyronor.Base.Tools.FileSystem(ctx.Resolve<IDuFileFactory>())).As<IFileSystem>();

                // Only writes a warning banner to the log. The switch itself takes effect in the
                // namespace chosen just below.
                if (_commonOptions.UseLoggingOnlyMethods)
                {
                    Log.Logger.Warning("********************************************************************************");
                    Log.Logger.Warning("*                     LOGGING ONLY                                             *");
                    Log.Logger.Warning("********************************************************************************");
                }
                // A null list becomes an empty dictionary. Otherwise each entry is keyed by its
                // SoftwarePoolId in upper case, so entries such as abc and ABC collide and make
                // ToImmutableDictionary throw ArgumentException, which the catch logs and
                // rethrows.
                var pkgExceptions = _commonOptions.PackageExceptions == null
                    ? ImmutableDictionary.Create<string, PackageException>()
                    : _commonOptions.PackageExceptions.ToImmutableDictionary(key => key.SoftwarePoolId.ToUpperInvariant(),
                                                                             val => val);

                // The type is only used to find its namespace and assembly for the scan below.
                var methodType = typeof(MethodFactory);
                // For a factory namespace N this gives either N.LoggingMethods or N.Methods, so
                // only one family of method classes is registered.
                var methodNamespace = _commonOptions.UseLoggingOnlyMethods ? $@"{methodType!.Namespace}.LoggingMethods" : $@"{methodType!.Namespace}.Methods";
                // Registered as its exact immutable dictionary type. Consumers must ask for
                // ImmutableDictionary<string, PackageException>.
                builder.RegisterInstance(pkgExceptions).AsSelf();
                // Autofac's IsInNamespace also matches nested namespaces. Every matching
                // IMethodClass type is registered per dependency and collected by MethodFactory.
                builder.RegisterAssemblyTypes(Assembly.GetAssembly(methodType))
                       .Where(x => x.IsInNamespace(methodNamespace))
                       .Where(x => x.IsAssignableTo<IMethodClass>())
                       .As<IMethodClass>();

                // The registry access is shared and feeds SystemAccess.
                builder.Register(ctx => new RegistryAccess()).As<IRegistryAccess>().SingleInstance();

                // Resolving IEnumerable<ISimpleCondition> gathers every type registered by the
                // scan at 174.
                builder.Register(ctx => new SimpleConditionBuilder(ctx.Resolve<ILogger<SimpleConditionBuilder>>(), ctx.Resolve<IEnumerable<ISimpleCondition>>()))
                       .As<ISimpleConditionBuilder>().SingleInstance();
                // The parser is shared by MethodBuilder and PackageFactory.
                builder.Register(ctx => new ConditionParser(ctx.Resolve<ISimpleConditionBuilder>()))
                       .As<IConditionParser>().SingleInstance();

                // The file finder is shared by ProcessHelper.
                builder.Register(ctx => new FileFinder(ctx.Resolve<ILogger<FileFinder>>()))
                       .As<IFileFinder>().SingleInstance();
                // True only for a 32-bit process on a 64-bit Windows. A 64-bit process, or any
                // process on a 32-bit OS, gets false.
                var useExternalDriverInstaller = Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess;
                // Receives the application folder and the flag computed above.
                builder.Register(ctx => new DriverInstaller(ctx.Resolve<ILogger<DriverInstaller>>(), ctx.Resolve<IProcessHelper>(), _appFolder, useExternalDriverInstaller))
                       .As<IDriverInstaller>().SingleInstance();

                // Gets the logger factory plus every IMethodClass type from the namespace scan at
                // 216.
                builder.Register(ctx => new MethodFactory(ctx.Resolve<ILoggerFactory>(), ctx.Resolve<IEnumerable<IMethodClass>>()))
                       .As<IMethodFactory>().SingleInstance();


                // Builds methods from the condition parser and the method factory.
                builder.Register(ctx => new MethodBuilder(ctx.Resolve<IConditionParser>(), ctx.Resolve<IMethodFactory>()))
                       .As<IMethodBuilder>().SingleInstance();

                // Registered by concrete type. It is resolved by ClientDataAccess.
                builder.Register(ctx => new PackageFactory(ctx.Resolve<IConditionParser>(), ctx.Resolve<IMethodBuilder>()))
                       .AsSelf().SingleInstance();
                builder.Register(ctx => new MethodBuilder(ctx.Resolve<IConditionParser>(), ctx.Resolve<IMethodFactory>()))
                       .As<IMethodBuilder>().SingleInstance();

                // The window manager and system access are resolved from registrations made
                // further down.
                builder.Register(ctx => new LicenseChecker(
                                     ctx.Resolve<ILogger<LicenseChecker>>(),
                                     ctx.Resolve<IWindowManager>(),
                                     ctx.Resolve<ISystemAccess>(),
                                     ctx.Resolve<TermsOfServiceDialogViewModelFactory>()
                                     ))
                       .As<ILicenseChecker>().SingleInstance();

                // A singleton that resolves MainWindowViewModel, ConfigDialogViewModelFactory and
                // DUAction, all of them singletons, so the launcher and the main window share the
                // same instances.
                builder.Register(ctx => new LauncherViewModel(
                                     ctx.Resolve<IInstanceChecker>(),
                                     ctx.Resolve<ILicenseChecker>(),
                                     ctx.Resolve<IWindowManager>(),
                                     ctx.Resolve<MainWindowViewModel>(),
                                     ctx.Resolve<ConfigDialogViewModelFactory>(),
                                     ctx.Resolve<DUAction>()
                                     ))
                        .AsSelf().SingleInstance();

                // The instance checker is shared by the launcher.
                builder.Register(ctx => new InstanceChecker()).As<IInstanceChecker>().SingleInstance();
                // Instances passed to RegisterInstance are shared, so every view model gets the
                // same window manager and event aggregator.
                builder.RegisterInstance(new WindowManager()).As<IWindowManager>();
                builder.RegisterInstance(new EventAggregator()).As<IEventAggregator>();
                // Registers every type in this assembly whose name ends in View, per dependency,
                // so each resolve creates a fresh view.
                builder.RegisterAssemblyTypes(Assembly.GetAssembly(typeof(Bootstrapper)))
                       .Where(type => type.Name.EndsWith("View"))
                       .AsSelf()
                       .InstancePerDependency();

                // RegisterType lets Autofac choose the constructor by reflection, unlike the
                // lambda registrations around it.
                builder.RegisterType<SystemInformationReader>().As<ISystemInformationReader>().SingleInstance();
                // Wmic shares the same ProcessHelper singleton.
                builder.Register(ctx => new Wmic(ctx.Resolve<ILogger<Wmic>>(), ctx.Resolve<IProcessHelper>())).As<IWmic>().SingleInstance();
                // The installation checker is a shared instance.
                builder.RegisterInstance(new InstallationChecker()).As<IInstallationChecker>();
                // Given the application folder. ConfigDialogViewModelFactory and
                // MainWindowViewModel share this one task scheduler manager.
                builder.RegisterInstance(new TaskSchedulerManager(_appFolder)).As<ITaskSchedulerManager>();

                // IEnumerable<IPanelFactory> collects every panel factory registered below,
                // including ScanProgressPanelViewModelFactory. Version resolves to the
                // productVersion instance registered later on.
                builder.Register(ctx => new MainWindowViewModel(
                                    ctx.Resolve<ISystemAccess>(),
                                    ctx.Resolve<IEnumerable<IPanelFactory>>(),
                                    ctx.Resolve<IDataAccessSelector>(),
                                    ctx.Resolve<IRebootManager>(),
                                    ctx.Resolve<ILogger<MainWindowViewModel>>(),
                                    _commonOptions.Web,
                                    ctx.Resolve<IWindowManager>(),
                                    ctx.Resolve<Version>(),
                                    ctx.Resolve<ConfigDialogViewModelFactory>(),
                                    ctx.Resolve<AboutDialogViewModel>(),
                                    ctx.Resolve<ITaskSchedulerManager>(),
                                    ctx.Resolve<ProposeInstalledDialogViewModel>()))
                       .AsSelf().SingleInstance();

                // With no As call, Autofac registers this under its concrete type, and
                // ConfigDialogViewModelFactory resolves it that way. The status file sits in the
                // common data folder and the notifier executable sits in the application folder.
                builder.Register(ctx => new AutomaticUpdateCheck(ctx.Resolve<ILogger<AutomaticUpdateCheck>>(), Path.Combine(_commonAppData, "webstatus.dat"), Path.Combine(_appFolder, "deskupdatenotifier.exe")));

                // Shared between LauncherViewModel and MainWindowViewModel.
                builder.Register(ctx => new ConfigDialogViewModelFactory(
                                                        ctx.Resolve<ILogger<ConfigDialogViewModel>>(),
                                                        ctx.Resolve<ITaskSchedulerManager>(),
                                                        ctx.Resolve<IProcessHelper>(),
                                                        _appFolder,
                                                        ctx.Resolve<AutomaticUpdateCheck>()))
                       .AsSelf().SingleInstance();

                // The reboot manager is a shared instance used by MainWindowViewModel and
                // RebootPanelViewModelFactory.
                builder.RegisterInstance(new Cyronor.Base.Tools.RebootManager()).As<IRebootManager>();
                // A singleton shared by the launcher, the start panel and the pending-operation
                // panel.
                builder.Register(ctx => new DUAction(ctx.Resolve<IWindowManager>())).AsSelf().SingleInstance();
                // The sleeper is one instance shared by the validator, extractor and repositories.
                builder.RegisterInstance(new Sleeper()).As<ISleeper>();


                #region DataAdapter

                #region Package ViewModel Factories

                // Each panel factory below is registered as IPanelFactory, and MainWindowViewModel
                // receives all of them together.
                builder.Register(ctx => new SelfUpdatePanelViewModelFactory(ctx.Resolve<IInstallationChecker>(), ctx.Resolve<IDataAccessSelector>()))
                       .As<IPanelFactory>().SingleInstance();
                // Also registered as IPanelFactory, so it joins the same set.
                builder.Register(ctx => new SelfUpdateProgressPanelViewModelFactory(ctx.Resolve<ISystemAccess>(), ctx.Resolve<IDataAccessSelector>(), ctx.Resolve<IAsyncProgressFactory>(), ctx.Resolve<IProcessHelper>()))
                       .As<IPanelFactory>().SingleInstance();
                // Gets the Web option directly.
                builder.Register(ctx => new StartPanelViewModelFactory(ctx.Resolve<IDataAccessSelector>(), _commonOptions.Web, ctx.Resolve<DUAction>()))
                       .As<IPanelFactory>().SingleInstance();
                // Uses the shared PrepareAndInstall singleton.
                builder.Register(ctx => new InstallationProgressPanelViewModelFactory(ctx.Resolve<IDataAccessSelector>(), ctx.Resolve<IPrepareAndInstall>()))
                       .As<IPanelFactory>().SingleInstance();
                //hig encryption logreader
                builder.Register(ctx => new HighEncryptionLogReader(ctx.Resolve<TermsOfServiceDialogViewModelFactory>(), ctx.Resolve<IWindowManager>(), HighEncryptionLogStatus.Unknown)).As<IHighEncryptionLogReader>().SingleInstance();
                // Each scan-result panel factory reads through the data access selector.
                builder.Register(ctx => new ScanResultBasicPanelViewModelFactory(ctx.Resolve<IDataAccessSelector>()))
                       .As<IPanelFactory>().SingleInstance();

                // Registered as IPanelFactory as well.
                builder.Register(ctx => new ScanResultAdvancedPanelViewModelFactory(ctx.Resolve<IDataAccessSelector>()))
                       .As<IPanelFactory>().SingleInstance();
                // Uses the shared DUAction singleton.
                builder.Register(ctx => new PendingOperationPanelViewModelFactory(ctx.Resolve<DUAction>()))
                       .As<IPanelFactory>().SingleInstance();
                // Uses the shared reboot manager.
                builder.Register(ctx => new RebootPanelViewModelFactory(ctx.Resolve<IRebootManager>()))
                       .As<IPanelFactory>().SingleInstance();

                #endregion Package ViewModel Factories

                //https://stackoverflow.com/questions/2138323/how-to-get-version-number-of-the-file-in-net
                var productVersion = new Version(FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(typeof(Bootstrapper)).Location).ProductVersion);
                // new Version(string) needs a dotted numeric ProductVersion. A null value or a
                // non-numeric part throws, and the catch below logs and rethrows.
                builder.RegisterInstance(productVersion).AsSelf();
                // The parsed version is captured by value in this lambda and in the two that
                // follow, rather than resolved from the container.
                builder.Register(ctx => new UpdateManager(ctx.Resolve<IDataAccessSelector>(), ctx.Resolve<ILogger<UpdateManager>>(), productVersion)).As<IUpdateManager>();

                // Has no SingleInstance, so each resolve builds a new about dialog with the same
                // version.
                builder.Register(ctx => new AboutDialogViewModel(productVersion)).AsSelf();

                // The flash manager is shared, and BiosPackageFactory receives it.
                builder.Register(ctx => new DeskFlashManager(ctx.Resolve<IProcessHelper>(), ctx.Resolve<ILogger<DeskFlashManager>>())).As<IDeskFlashManager>().SingleInstance();

                // The BIOS package factory is shared.
                builder.Register(ctx => new BiosPackageFactory(ctx.Resolve<IDeskFlashManager>())).As<IBiosPackageFactory>().SingleInstance();
                //special
                builder.Register(ctx => new ClientDataAccess(ctx.Resolve<IDataAccessSelector>(), ctx.Resolve<PackageFactory>(), ctx.Resolve<IBiosPackageFactory>(), ctx.Resolve<ILogger<ClientDataAccess>>(), true)).As<IClientDataAccess>().SingleInstance();
                // Wraps ToolRunner. Being a singleton, one cache is shared by all users of
                // SystemAccess.
                builder.Register(ctx => new HardwareScannerCache(ctx.Resolve<IToolRunner>(), ctx.Resolve<ILogger<HardwareScannerCache>>())).As<IHardwareScannerCache>().SingleInstance();
                // Registered only as its concrete type, so nothing receives it as ISystemAccess
                // unless the branch below wraps it.
                builder.Register(ctx => new SystemAccess(ctx.Resolve<ISystemInformationReader>(), ctx.Resolve<IRegistryAccess>(), ctx.Resolve<IHardwareScannerCache>())).AsSelf().SingleInstance();
                // Picks the single ISystemAccess implementation. Both branches expand environment
                // variables in StateFileName, which by default points under %LOCALAPPDATA%.
                if (_commonOptions.ReadFromStateFile)
                {
                    // In this branch the registered SystemAccess is never requested as
                    // ISystemAccess.
                    builder.Register(ctx => new ReadingSystemAccess(Environment.ExpandEnvironmentVariables(_commonOptions.StateFileName))).As<ISystemAccess>().SingleInstance();
                }
                else
                {
                    // Wraps the concrete SystemAccess and hands it the expanded state file path.
                    builder.Register(ctx => new LoggingSystemAccess(ctx.Resolve<ILogger<LoggingSystemAccess>>(), ctx.Resolve<SystemAccess>(), Environment.ExpandEnvironmentVariables(_commonOptions.StateFileName))).As<ISystemAccess>().SingleInstance();
                }

                // Combines whichever ISystemAccess was chosen above with the client data access.
                builder.Register(ctx => new SystemReader(
                                     ctx.Resolve<ISystemAccess>(),
                                     ctx.Resolve<IClientDataAccess>()
                                     ))
                    .As<ISystemReader>().SingleInstance();
                // The reader is shared by InstallablePackageReader.
                builder.Register(ctx => new EvaluatedPackageReader(ctx.Resolve<ILogger<EvaluatedPackageReader>>(), false))
                       .As<IEvaluatedPackageReader>().SingleInstance();

                // The scan progress panel joins the IPanelFactory set. It is also given
                // productVersion.
                builder.Register(ctx => new ScanProgressPanelViewModelFactory(
                                     ctx.Resolve<ILogger<ScanProgressPanelViewModel>>(),
                                     ctx.Resolve<IInstallablePackageReader>(),
                                     ctx.Resolve<ISystemAccess>(),
                                     ctx.Resolve<IUpdateManager>(),
                                     productVersion))
                    .As<IPanelFactory>().SingleInstance();
                // Receives every SourceEntry: the remote entry registered below plus one per local
                // source whose database file existed when Configure ran.
                builder.Register(ctx => new DataAccessSelector(ctx.Resolve<IEnumerable<SourceEntry>>())).As<IDataAccessSelector>().SingleInstance();

                #region Remote Data

                // The client factory, handler factory and network client factory below are created
                // per resolve.
                builder.Register(ctx => new RemoteClientFactory()).As<IRemoteClientFactory>();
                // The proxy settings are passed through from the options.
                builder.Register(ctx => new HttpHandlerFactory(_commonOptions.Proxy, ctx.Resolve<ILogger<HttpHandlerFactory>>())).As<IHttpHandlerFactory>();
                // Also uses the URL selector singleton registered two registrations further down.
                builder.Register(ctx => new RemoteNetworkClientFactory(ctx.Resolve<ILogger<RemoteNetworkClient>>(), ctx.Resolve<IHttpHandlerFactory>(), ctx.Resolve<IURLSelector>())).As<INetworkClientFactory>();
                // Feeds ScanProgressPanelViewModelFactory.
                builder.Register(ctx => new InstallablePackageReader(ctx.Resolve<ISystemReader>(), ctx.Resolve<IEvaluatedPackageReader>())).As<IInstallablePackageReader>().SingleInstance();
                // new to 4.2.99
                builder.Register(ctx => new URLSelector(_commonOptions.RemoteDataSources, ctx.Resolve<IHttpHandlerFactory>(), ctx.Resolve<ILogger<URLSelector>>())).As<IURLSelector>().SingleInstance();
                // SourceEntry is registered by concrete type. The nested RemoteDataAccess,
                // RemotePackageRepository and RemoteDownloadManager are built inline, so they
                // exist only inside this single entry.
                builder.Register(ctx => new SourceEntry(
                                                    new RemoteDataAccess(ctx.Resolve<IRemoteClientFactory>(), ctx.Resolve<INetworkClientFactory>(), ctx.Resolve<ILogger<RemoteDataAccess>>(), ctx.Resolve<IHighEncryptionLogReader>()),
                                                    new RemotePackageRepository(
                                                                    ctx.Resolve<IFileSystem>(),
                                                                    new RemoteDownloadManager(
                                                                                            ctx.Resolve<IFileSystem>(),
                                                                                            ctx.Resolve<INetworkClientFactory>(),
                                                                                            ctx.Resolve<IRemoteClientFactory>(),
                                                                                            ctx.Resolve<ILogger<RemoteDownloadManager>>(),
                                                                                            ctx.Resolve<IHighEncryptionLogReader>()
                                        ),
                                                                    ctx.Resolve<ILogger<RemotePackageRepository>>(),
                                                                    ctx.Resolve<ISleeper>(),
                                                                    Environment.ExpandEnvironmentVariables(_commonOptions.CacheFolder)),
                                                    isLocal: false,
                                                    displayText: "Pelvitia Web Service")
                       ).SingleInstance();

                #endregion Remote Data

                #region Local Data

                // Each local source contributes a SourceEntry only when its database file exists
                // at this moment, so a file created later is not picked up until the next start.
                var localDataSources = _commonOptions.LocalDataSources;
                foreach (var lds in localDataSources)
                {
                    // Both paths are expanded once here and captured by the registration lambda
                    // below.
                    var projectDb = Environment.ExpandEnvironmentVariables(lds.ProjectDb);
                    var projectFolder = Environment.ExpandEnvironmentVariables(lds.ProjectFolder);

                    // A missing file is skipped silently with no log entry.
                    if (File.Exists(projectDb))
                    {
                        //hook the static LocalPackageFinder into the IDataAccess (call it f.e. ProjectFolder)
                        builder.Register(ctx => new SourceEntry(
                                                            new LocalDataAccess(new DatabaseGenerator(projectDb, Environment.ExpandEnvironmentVariables(_commonOptions.CacheFolder)), ctx.Resolve<ILogger<LocalDataAccess>>()),
                                                            new LocalPackageFinder(
                                                                            ctx.Resolve<IFileSystem>(),
                                                                            projectFolder,
                                                                            ctx.Resolve<IDuFileFactory>(),
                                                                            ctx.Resolve<ISleeper>(),
                                                                            ctx.Resolve<ILogger<LocalPackageFinder>>(),
                                                                            Environment.ExpandEnvironmentVariables(_commonOptions.CacheFolder),
                                                                            false),
                                                            isLocal: true,
                                                            displayText: lds.DisplayName))
                               .SingleInstance();
                    }
                }

                #endregion Local Data

                #endregion DataAdapter

                // After this, GetInstance and GetAllInstances can resolve, though no lambda has
                // run yet.
                _container = builder.Build();
                Log.Logger.Debug("Configuration completed successfully.");
            }
            catch (Exception exc)
            {
                // The failure is logged and then rethrown to the caller.
                Log.Logger.Error(exc, $@"Exception during configuration: {exc.Message}.");
                throw;
            }
        }



        /// <summary>
        /// Caliburn.Micro calls this for its lookups. A null or empty key resolves by type, and any
        /// other key resolves a named registration for that type.
        /// </summary>
        protected override object GetInstance(Type serviceType, string key)
        {
            try
            {
                Log.Logger.Debug($@"Retrieving instance of type {serviceType.Name} (Key:{key}).");
                return string.IsNullOrEmpty(key) ? _container.Resolve(serviceType) : _container.ResolveNamed(key, serviceType);
            }
            catch (Exception exc)
            {
                // Autofac wraps exceptions thrown inside registration lambdas. What is thrown here
                // is whatever exc.InnerMost() returns for the caught exception.
                throw exc.InnerMost();
            }
        }

        /// <summary>
        /// Builds IEnumerable&lt;serviceType&gt;, for example IEnumerable&lt;IPanelFactory&gt;, so
        /// Autofac returns every registration of that service, or an empty sequence when there are
        /// none.
        /// </summary>
        protected override IEnumerable<object> GetAllInstances(Type serviceType)
        {
            Type enumerableType = typeof(IEnumerable<>).MakeGenericType(serviceType);
            return _container.Resolve(enumerableType) as IEnumerable<object>;
        }

        #endregion Overrides
    }
}
