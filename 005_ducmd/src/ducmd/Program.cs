/*
 * Runs a command line updater. It prints a banner, creates a temp folder for this run, reads
 * configuration into options and a Serilog logger, sets the culture and parses the command line.
 * Maintenance switches (driver install, finishing an installation update, help, error codes,
 * uninstall or installation-update start, manual scheduling, proxy password) are handled on the
 * spot and leave Main early, and a scan only goes on when a stored status byte allows it.
 * Otherwise Configure builds an Autofac container, selects a web or local data source, and
 * DuCmd.Run yields the exit code. Failures are wrapped, and their error code becomes the exit
 * code.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Cyronor.Base.Abstractions;
using Cyronor.Base.CommonConfiguration;
using Cyronor.Base.DataAdapter;
using Cyronor.Base.Errors;
using Cyronor.Base.Tools;
using Cyronor.Hardware;
using Cyronor.LocalData;
using Cyronor.Methods;
using Cyronor.Methods.Conditions;
using Cyronor.Methods.Conditions.Conditions;
using Cyronor.RemoteData;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Environment = System.Environment;
using Serilog;
using SourceEntry = Cyronor.Base.Abstractions.SourceEntry;
using Version = System.Version;

namespace ducmd
{
    class Program
    {
        /// <summary>
        /// Base configuration handed to CommonConfiguration.Build. It sets Serilog to Information
        /// level with a file sink under %LOCALAPPDATA%, turns web mode off, enables one remote data
        /// source and sets the proxy type to WINDOWS. Values from other configuration sources can
        /// override these keys.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> DefaultConfiguration =
            new Dictionary<string, string>
            {
                { "Serilog:MinimumLevel", "Information" },
                { "Serilog:WriteTo:0:Name", "File" },
                {
                    "Serilog:WriteTo:0:Args:path",
                    @"%LOCALAPPDATA%\Pelvitia\DeskUpdate\Logs\DuCmd.log"
                },
                { "Serilog:Enrich:0", "FromLogContext" },
                { "DUCMD:Web", "false" },
                { "DUCMD:RemoteDataSources:0:ServerUri", "https://update-server.example:4713/.." },
                { "DUCMD:RemoteDataSources:0:Enabled", "true" },
                { "DUCMD:Proxy:ProxyType", "WINDOWS" },
            };
    
        static void Main(string[] args)
        {
            // Main fails before entering the try block if the assembly has no file location, so
            // neither the temp folder nor the console redirection has been set up when this
            // throws.
            var assemblyLocation = Assembly.GetAssembly(typeof(Program))
                ?.Location
                ?? throw new Exception("Assembly location could not be found");
    
            var productVersion = new Version(FileVersionInfo
                .GetVersionInfo(assemblyLocation).ProductVersion ?? "");
    
            var copyrightMessage = $"ducmd {productVersion}\n" +
                                   "Copyright © Pelvitia Client Computing Limited 2023\n" +
                                   "DeskUpdate command line application\n";
    
            // The banner goes to the real stderr before the writers are swapped, so it never
            // carries the "STDERR: " prefix.
            Console.Error.WriteLine(copyrightMessage);

            // The original writers are kept so the finally block can put them back before the
            // prefixing writers are disposed.
            var consoleOut = Console.Out;
            var consoleErr = Console.Error;
            var stdout = new DoubleWriter(Console.Out, "STDOUT: ");
            var stderr = new DoubleWriter(Console.Error, "STDERR: ");

            // Set only on the paths that reach the end of Main. The early returns leave void Main
            // with exit code 0 instead.
            int returnCode;
            try
            {
                // Each run gets its own folder with a fresh GUID under the system temp path.
                // WorkingDirectoryFactory works inside it, and the finally block deletes it
                // recursively.
                _tmpFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                Directory.CreateDirectory(_tmpFolder);
    
                // Must run before any Log call, because ReadConfiguration is what assigns
                // Log.Logger.
                _options = ReadConfiguration();
                Log.Information("{CopyrightMessage}", copyrightMessage);
                // From here on, console writes go through the DoubleWriter instances with their
                // "STDOUT: " and "STDERR: " prefixes.
                Console.SetOut(stdout);
                Console.SetError(stderr);
                // The culture comes from the configured options before ProcessCommandLine runs.
                var culture = SetupCulture(_options);
                CommandLineParser.ProcessCommandLine(args, _options);
                // Starts with only Serilog logging registered. The early branches below build
                // service providers from this collection just to get ILogger instances, and
                // Configure later copies it into the Autofac builder.
                _services = new ServiceCollection();

                _services.AddLogging(loggingBuilder
                    => loggingBuilder.AddSerilog(dispose: true));

                if (_options.InstallDriver != null)
                {
                    // Environment.Exit ends the process right away with the code chosen here, so
                    // the return after it is never reached.
                    Environment.Exit(DoInstallDriver(_options.InstallDriver, AppFolder) ? 1 : 0);
                    return;
                }

                if (_options.FinishInstallationUpdate)
                {
                    // Restores the task scheduling and restarts the notifier, then exits with code
                    // 0.
                    DoFinishInstallationUpdate(AppFolder);
                    Environment.Exit(0);
                    return;
                }

                if (_options.ShowHelp)
                {
                    Console.WriteLine(Usage.Show());
                    return;
                }
    
                if (_options.ListErrorCodes)
                {
                    Console.WriteLine(ErrorCodes.ShowAllErrorNumbers());
                    return;
                }

                // Path of the one-byte status file under CommonApplicationData. The Scan branch
                // reads the same file, and AutomaticUpdateCheck is given this path so it can
                // create or delete it.
                var statusFile = @$"{Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)}\Pelvitia\DeskUpdate\webstatus.dat";
                // StartInstallationUpdate reuses the uninstall steps, but passes keepSettings =
                // true so the status file is left as it is.
                if (_options.Uninstall || _options.StartInstallationUpdate)
                {
                    var executablePath = Path.Combine(AppFolder, "deskupdatenotifier.exe");
                    DoUninstall(new AutomaticUpdateCheck(_services.BuildServiceProvider().GetRequiredService<ILogger<AutomaticUpdateCheck>>(), statusFile, executablePath), _options.StartInstallationUpdate);
                    return;
                }

                // Manual scheduling always turns the automatic check on. ManualTrue creates the
                // status file and ManualFalse deletes it, and then the scheduled task is written
                // with the requested interval.
                if (_options.ScheduleScan == ScheduleScanType.ManualFalse || _options.ScheduleScan == ScheduleScanType.ManualTrue)
                {
                    var executablePath = Path.Combine(AppFolder, "deskupdatenotifier.exe");
                    new AutomaticUpdateCheck(_services.BuildServiceProvider().GetRequiredService<ILogger<AutomaticUpdateCheck>>(), statusFile, executablePath).SetAutomaticUpdateCheck(
                        true, _options.ScheduleScan == ScheduleScanType.ManualTrue
                            ? WebStatusDatHandling.Create
                            : WebStatusDatHandling.Delete);
                    new TaskSchedulerManager(AppFolder).Write(_options.ScheduleInterval, true);
                    return;
                }

                if (_options.Scan)
                {
                    // Builds the same path as statusFile, so a scan follows what the scheduling
                    // branch stored there.
                    string storedStatus = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pelvitia\\DeskUpdate"), "webstatus.dat");
                    _options.Web = false;
                    try
                    {
                        // Only the first byte counts: any non-zero value turns web mode on. A
                        // missing, locked or empty file ends up in the catch block.
                        using var reader = new BinaryReader(File.OpenRead(storedStatus));
                        _options.Web = reader.ReadByte() != 0;
                        reader.Close();
                    }
                    catch (Exception e)
                    {
                        Log.Logger?.Warning(e, "Failed to read webstatus.dat");
                        _options.Web = false;
                    }

                    // With no readable non-zero byte the scan quietly does nothing and exits with
                    // code 0.
                    if (!_options.Web)
                    {
                        return;
                    }
                }

                // Setting a proxy password is a job on its own: the password is stored and Main
                // returns without running any command.
                if (!string.IsNullOrEmpty(_options.ProxyPassword))
                {
                    CommonConfiguration.SetProxyPassword(_options.ProxyPassword ?? "");
                    return;
                }

                // Configure runs after ReadAppFolder, which means DU_APPFOLDER is already set. The
                // default local data source paths, which expand %DU_APPFOLDER%, depend on that.
                var container = Configure(_options, culture, productVersion, AppFolder, _tmpFolder);
    
                // Each argument is quoted and followed by a comma. For args ["/list", "a b"] the
                // result is " '/list', 'a b',".
                Log.Logger?.Information("Command line arguments are: {Arguments}", args.Aggregate("",
                    (acc, it) => acc + $" '{it}'," ));


                // Runs before any command, so a second instance is handled by the checker before
                // DuCmd touches packages.
                var instanceChecker = container.Resolve<IInstanceChecker>();
                instanceChecker.EnsureSingleInstance();
    
                var duCmd = container.Resolve<DuCmd>();
                // Blocks on the async Run. Its integer result becomes the process exit code at the
                // end of Main.
                returnCode = duCmd.Run(_options).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                // Turns any exception into the wrapped error type, whose ErrorCode is used below
                // as the exit code.
                var err = ex.Wrap();

                if (err is StandardError standardError)
                {
                    Console.Error.WriteLine(ExceptionHelper.Format(standardError));
                }
                else
                {
                    Console.Error.WriteLine(ExceptionHelper.Format(err));
                    var inner = err.InnerMost();
                    // Only for error code 9099 are the innermost exception's message and stack
                    // trace also written to stderr.
                    if (err.ErrorCode == 9099)
                    {
                        Console.Error.WriteLine("=> " + inner.Message);
                        Console.Error.WriteLine(inner.StackTrace);
                    }
                }

                // Goes to the Serilog sink as well as the console, with the stack trace of the
                // outer exception.
                Log.Logger?.Error(ex, "StackTrace: {StackTrace}", ex.StackTrace);
                returnCode = err.ErrorCode;
            }
            finally
            {
                try
                {
                    // This cleanup runs after normal completion, after the early returns inside
                    // try, and after caught errors. A failed delete is only reported, so the exit
                    // code is not changed.
                    Directory.Delete(_tmpFolder, true);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"Failed to delete directory {_tmpFolder}: {e.Message}");
                }

                try
                {
                    // The originals are restored before the prefixing writers are disposed, so
                    // later console output does not go to a disposed writer.
                    Console.SetOut(consoleOut);
                    Console.SetError(consoleErr);
                    stdout.Dispose();
                    stderr.Dispose();
                }
                // Ignoring errors on the output streams
                catch (Exception) { }
            }

            // Only reached when neither an early return nor an Environment.Exit call ended the
            // run.
            Environment.Exit(returnCode);
        }

        /// <summary>
        /// Turns the automatic check off unless keepSettings is true, sets the scheduled task to
        /// Disabled and stops every running notifier process.
        /// </summary>
        private static void DoUninstall(AutomaticUpdateCheck updateCheck, bool keepSettings)
        {
            if (!keepSettings)
            {
                updateCheck.SetAutomaticUpdateCheck(false, WebStatusDatHandling.Delete);
            }

            var schedulerManager = new TaskSchedulerManager(AppFolder);
            // Reads the current task state first, then writes Disabled with false as the second
            // argument. DoFinishInstallationUpdate later calls Restore on the same manager type.
            schedulerManager.Read();
            schedulerManager.Write(AutoUpdateCheckInterval.Disabled, false);
            var runningProcesses = Process.GetProcessesByName("DeskUpdateNotifier");
            // One process that cannot be killed is logged and skipped, and the loop goes on with
            // the rest.
            foreach (var process in runningProcesses)
            {
                try
                {
                    process.Kill();
                }
                catch (Exception e)
                {
                    Log.Logger?.Warning(e, "Failed to kill process {Id}", process.Id);
                }
            }
        }

        /// <summary>
        /// The scheduler state is restored before the notifier is started, with empty arguments and
        /// the application folder as its working directory. StartAndForget does not wait for the
        /// process.
        /// </summary>
        private static void DoFinishInstallationUpdate(string appFolder)
        {
            var logger = _services.BuildServiceProvider().GetService<ILogger<FileFinder>>();
            var schedulerManager = new TaskSchedulerManager(AppFolder);
            schedulerManager.Restore();
            var processHelper = new ProcessHelper(new FileFinder(logger));
            var executablePath = Path.Combine(appFolder, "deskupdatenotifier.exe");
            processHelper.StartAndForget(executablePath, "", appFolder);
        }

        /// <summary>
        /// At this point _services holds only logging, so the provider here only supplies loggers.
        /// The false passed to DriverInstaller is the flag that Configure sets for a 32-bit process
        /// on a 64-bit OS.
        /// </summary>
        private static bool DoInstallDriver(string optionsInstallDriver, string appFolder)
        {
            var serviceProvider = _services.BuildServiceProvider();

            var logger = serviceProvider.GetService<ILogger<DriverInstaller>>();
            var fileFinderLogger = serviceProvider.GetService<ILogger<FileFinder>>();
            return new DriverInstaller(logger, new ProcessHelper(new FileFinder(fileFinderLogger)), appFolder, false)
                .DiInstallDriver(optionsInstallDriver)
                .GetAwaiter()
                .GetResult();
        }

        /// <summary>
        /// Runs once, through the AppFolder static initializer. The order of preference is the
        /// DU_APPFOLDER variable, then the directory of this assembly, then a fixed folder on drive
        /// C.
        /// </summary>
        private static string ReadAppFolder()
        {
            var assemblyLocation = Assembly.GetAssembly(typeof(Program))
                ?.Location;
            var assemblyPath = assemblyLocation == null ? null : Path.GetDirectoryName(assemblyLocation);

            var appFolder = Environment.GetEnvironmentVariable("DU_APPFOLDER")
                            ?? assemblyPath
                            ?? @"C:\DESKUPDATE";
            // The folder must already exist, otherwise a coded error is thrown.
            if (!Directory.Exists(appFolder))
            {
                throw ErrorCodes.FailedToReadApplicationFolder();
            }

            // Removes trailing separators of both kinds, so "D:\Apps\Update\" becomes
            // "D:\Apps\Update".
            appFolder = appFolder.TrimEnd(Path.DirectorySeparatorChar)
                .TrimEnd(Path.AltDirectorySeparatorChar);
            // A drive root has no parent directory. For example "C:\" trims to "C:", for which
            // GetDirectoryName returns null, so a root is rejected.
            if (Path.GetDirectoryName(appFolder) == null)
            {
                throw ErrorCodes.NoRootDirectory();
            }

            // Sets the variable only if it was unset. Process-level environment variables are
            // inherited by the child processes started later, and %DU_APPFOLDER% placeholders
            // expand to this folder.
            if (Environment.GetEnvironmentVariable("DU_APPFOLDER") == null)
            {
                Environment.SetEnvironmentVariable("DU_APPFOLDER", appFolder);
            }

            return appFolder;
        }

        /// <summary>
        /// Builds the whole dependency graph from the options and returns a container whose
        /// IDataAccessSelector already points at one data source. Registrations without
        /// SingleInstance give a new object on every resolve. Those with it, and RegisterInstance
        /// ones, are shared for the container's lifetime.
        /// </summary>
        private static IContainer Configure(DuCmdOptions options, CultureInfo culture,
            Version productVersion, string appFolder, string tmpFolder)
        {
            // The tools folder is derived from the application folder and must exist before
            // anything is registered, because ToolRunner is given this path.
            var toolsFolder = ToolRunner.CalculateToolsDirectory(appFolder);
            if (!Directory.Exists(toolsFolder))
            {
                throw ErrorCodes.InternalError($"{toolsFolder} does not exist!");
            }

            Log.Logger.Information("********************************************************************************");
            Log.Logger.Information("*                     STARTING DUCMD                                           *");
            Log.Logger.Information("********************************************************************************");

            var builder = new ContainerBuilder();
            // Copies the logging services into Autofac, so every ctx.Resolve<ILogger<T>> below
            // comes from Serilog.
            builder.Populate(_services);
            builder.Register(ctx =>
                    new UpdateManager(ctx.Resolve<IDataAccessSelector>(),
                        ctx.Resolve<ILogger<UpdateManager>>(), productVersion))
                .As<IUpdateManager>();

            builder.RegisterInstance(new InstanceChecker()).As<IInstanceChecker>();
          
            builder.RegisterInstance(new AsyncProgressFactory(new LogEventPublisher()))
                .As<IAsyncProgressFactory>();


            builder.RegisterInstance(new Sleeper())
                .As<ISleeper>();


            builder.Register(ctx => new BatteryStatusReader(options.IgnoreBattery))
                .As<IBatteryStatusReader>().SingleInstance();

            builder.Register(ctx =>
                    new Cyronor.Installer.Installer(ctx.Resolve<ILogger<Cyronor.Installer.Installer>>(),
                        ctx.Resolve<IBatteryStatusReader>()))
                .As<IInstaller>();

            builder.RegisterInstance(new WorkingDirectoryFactory(tmpFolder))
                .As<IWorkingDirectoryFactory>();

            builder.Register(ctx => new Cyronor.Installer.CertificateReader())
                .As<ICertificateReader>().SingleInstance();

            // WaitOnError is raised to at least 1, so 0 or a negative value reaches
            // PackageValidator as 1.
            builder.Register(ctx =>
                    new Cyronor.Installer.PackageValidator(ctx.Resolve<ILogger<Cyronor.Installer.PackageValidator>>(),
                        ctx.Resolve<ICertificateReader>(),
                        ctx.Resolve<ISleeper>(),
                        Math.Max(options.WaitOnError, 1)))
                .As<IPackageValidator>().SingleInstance();

            builder.Register(ctx => new ArchiveExtractor())
                .As<IArchiveExtractor>();

            builder.Register(ctx =>
                    new Cyronor.Installer.PackageExtractor(ctx.Resolve<ILogger<Cyronor.Installer.PackageExtractor>>(),
                        ctx.Resolve<IFileSystem>(),
                        ctx.Resolve<IWorkingDirectoryFactory>(),
                        ctx.Resolve<IArchiveExtractor>(),
                        ctx.Resolve<IPackageValidator>(),
                        ctx.Resolve<ISleeper>()))
                .As<IPackageExtractor>().SingleInstance();


            builder.Register(ctx => new Cyronor.Base.DataAdapter.DirectoryResolver(ctx.Resolve<IDataAccessSelector>(),
                    ctx.Resolve<IPackageExtractor>(), ctx.Resolve<IAsyncProgressFactory>()))
                .As<IDirectoryResolver>().SingleInstance();

            builder.Register(ctx => new Cyronor.Installer.PrepareAndInstall(ctx.Resolve<IDirectoryResolver>(),
                    ctx.Resolve<IInstaller>()))
                .As<IPrepareAndInstall>().SingleInstance();

            builder.RegisterInstance(new RebootManager()).As<IRebootManager>();
            builder.Register(ctx => new ElevationReader()).As<IElevationReader>().SingleInstance();

            // The install command, the schedule-scan command and the list command are all
            // registered as ICommand. DuCmd receives the whole set through IEnumerable<ICommand>.
            builder.Register(ctx =>
                    new Commands.InstallCommand(ctx.Resolve<IInstallablePackageReader>(),
                            ctx.Resolve<IPrepareAndInstall>(),
                            ctx.Resolve<ILogger<Commands.InstallCommand>>(),
                            options.AllowReboot ? ctx.Resolve<IRebootManager>() : new NoReboot(),
                            ctx.Resolve<IElevationReader>(),
                            0,
                            options.ReturnCodeForReboot)
                )
                .As<ICommand>().SingleInstance();

            builder.Register(ctx => new Commands.ScheduleScanCommand(
                           ctx.Resolve<IDriverList>())
                )
                .As<ICommand>().SingleInstance();

            builder.Register(ctx => new DriverList(ctx.Resolve<IInstallablePackageReader>(),
                    ctx.Resolve<ISystemReader>()))
                .As<IDriverList>().SingleInstance();

            builder.Register(ctx => new Commands.ListCommand(ctx.Resolve<IDriverList>(),
                    ctx.Resolve<ISystemReader>()))
                .As<ICommand>().SingleInstance();

            builder.Register(ctx => new DuCmd(ctx.Resolve<IEnumerable<ICommand>>(), ctx.Resolve<IUpdateManager>()))
                .AsSelf()
                .SingleInstance();

            builder.Register(ctx => new DuFileFactory(ctx.Resolve<ILogger<DuFile>>()))
                .As<IDuFileFactory>();

            builder.Register(ctx => new HardwareScanner(ctx.Resolve<ILogger<HardwareScanner>>(),
                    ctx.Resolve<ISystemAccess>(), options.UseCompatibleIds))
                .As<IHardwareScanner>().SingleInstance();

            var conditionsAssembly = Assembly.GetAssembly(typeof(AndCondition));
            if (conditionsAssembly == null)
            {
                throw new Exception("Failed to locate assembly for conditions");
            }

            // Registers every type from the conditions assembly that can be assigned to
            // ISimpleCondition. SimpleConditionBuilder receives them all as a sequence.
            builder.RegisterAssemblyTypes(conditionsAssembly)
                .Where(x => x.IsAssignableTo<ISimpleCondition>())
                .As<ISimpleCondition>();


            builder.RegisterInstance(culture).AsSelf();

            // True only for a 32-bit process on a 64-bit Windows. This is the flag the
            // DriverInstaller registration below receives.
            var useExternalDriverInstaller = Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess;

            builder.Register(ctx => new DriverInstaller(
                    ctx.Resolve<ILogger<DriverInstaller>>(), ctx.Resolve<IProcessHelper>(), appFolder, useExternalDriverInstaller)
            ).As<IDriverInstaller>().SingleInstance();

            builder.Register(ctx => new SimpleConditionBuilder(ctx.Resolve<ILogger<SimpleConditionBuilder>>(),
                    ctx.Resolve<IEnumerable<ISimpleCondition>>()))
                .As<ISimpleConditionBuilder>().SingleInstance();

            builder.Register(ctx => new ConditionParser(ctx.Resolve<ISimpleConditionBuilder>()))
                .As<IConditionParser>().SingleInstance();

            builder.Register(ctx => new DucmdHighEncryptionLogReader())
                .As<IHighEncryptionLogReader>().SingleInstance();

            // methods
            if (options.UseLoggingOnlyMethods)
            {
                Log.Logger.Warning("********************************************************************************");
                Log.Logger.Warning("*                     LOGGING ONLY                                             *");
                Log.Logger.Warning("********************************************************************************");
            }

            // Entries without a SoftwarePoolId are dropped and the rest are keyed by the
            // upper-case id. Two ids that differ only in case, such as "ab1" and "AB1", produce
            // the same key, and ToImmutableDictionary throws on that duplicate.
            var packageExceptions = options.PackageExceptions
                .Where(x => x.SoftwarePoolId != null)
                .ToImmutableDictionary(x => x.SoftwarePoolId!.ToUpperInvariant(), val => val);
            builder.RegisterInstance(packageExceptions)
                .AsSelf();

            var assemblyType = typeof(MethodFactory);
            // Chooses which namespace is scanned for method classes. For example, with namespace N
            // of MethodFactory the scan uses "N.LoggingMethods" or "N.Methods", depending on
            // UseLoggingOnlyMethods.
            var methodNamespace = options.UseLoggingOnlyMethods
                ? $"{assemblyType.Namespace}.LoggingMethods"
                : $"{assemblyType.Namespace}.Methods";
            var methodAssembly = Assembly.GetAssembly(assemblyType);
            if (methodAssembly == null)
            {
                throw new Exception("Failed to locate assemblies for methods");
            }

            // Only types that are both in the chosen namespace and assignable to IMethodClass are
            // registered. The regular MethodFactory receives them as a sequence.
            builder.RegisterAssemblyTypes(methodAssembly)
                .Where(x => x.IsInNamespace(methodNamespace))
                .Where(x => x.IsAssignableTo<IMethodClass>())
                .As<IMethodClass>();

            builder.Register(ctx => new FileFinder(ctx.Resolve<ILogger<FileFinder>>()))
                .As<IFileFinder>().SingleInstance();

            // Logging only: every method entry, whatever its name, only prints what it would run.
            builder.Register(ctx => options.UseLoggingOnlyMethods
                    ? (IMethodFactory)new LoggingMethodFactory(ctx.Resolve<ILoggerFactory>())
                    : new MethodFactory(ctx.Resolve<ILoggerFactory>(), ctx.Resolve<IEnumerable<IMethodClass>>()))
                .As<IMethodFactory>().SingleInstance();

            builder.Register(ctx => new MethodBuilder(ctx.Resolve<IConditionParser>(),
                    ctx.Resolve<IMethodFactory>()))
                .As<IMethodBuilder>().SingleInstance();

            builder.Register(ctx => new PackageFactory(ctx.Resolve<IConditionParser>(),
                    ctx.Resolve<IMethodBuilder>()))
                .AsSelf().SingleInstance();

            builder.Register(ctx => new DeskFlashManager(ctx.Resolve<IProcessHelper>(),
                    ctx.Resolve<ILogger<DeskFlashManager>>(), options))
                .As<IDeskFlashManager>().SingleInstance();

            builder.Register(ctx => new BiosPackageFactory(ctx.Resolve<IDeskFlashManager>()))
                .As<IBiosPackageFactory>().SingleInstance();

            builder.Register(_ => new RemoteClientFactory())
                .As<IRemoteClientFactory>();

            builder.Register(c =>
                    new HttpHandlerFactory(options.Proxy, c.Resolve<ILogger<HttpHandlerFactory>>()))
                .As<IHttpHandlerFactory>();

            builder.Register(ctx =>
                    new RemoteNetworkClientFactory(ctx.Resolve<ILogger<RemoteNetworkClient>>(),
                        ctx.Resolve<IHttpHandlerFactory>(),
                        ctx.Resolve<IURLSelector>()))
                .As<INetworkClientFactory>();


            builder.Register(ctx => new FileSystem(ctx.Resolve<IDuFileFactory>()))
                .As<IFileSystem>();

            builder.Register(ctx =>
                    new URLSelector(options.RemoteDataSources,
                        ctx.Resolve<IHttpHandlerFactory>(),
                        ctx.Resolve<ILogger<URLSelector>>()))
                .As<IURLSelector>().SingleInstance();

            // The web source is registered on every run, whatever the Web setting. Its repository
            // caches downloads in CacheFolder after environment variables are expanded, and the
            // third constructor argument is false, while local entries pass true.
            builder.Register(ctx =>
                    new SourceEntry(new RemoteDataAccess(ctx.Resolve<IRemoteClientFactory>(),
                            ctx.Resolve<INetworkClientFactory>(),
                            ctx.Resolve<ILogger<RemoteDataAccess>>(), ctx.Resolve<IHighEncryptionLogReader>()),
                        new RemotePackageRepository(ctx.Resolve<IFileSystem>(),
                            new RemoteDownloadManager(ctx.Resolve<IFileSystem>(),
                                ctx.Resolve<INetworkClientFactory>(), ctx.Resolve<IRemoteClientFactory>(),
                                ctx.Resolve<ILogger<RemoteDownloadManager>>(), ctx.Resolve<IHighEncryptionLogReader>()),
                            ctx.Resolve<ILogger<RemotePackageRepository>>(),
                            ctx.Resolve<ISleeper>(),
                            Environment.ExpandEnvironmentVariables(options.CacheFolder)),
                        false, @"Pelvitia Web Service")
                )
                .AsSelf().SingleInstance();

            // Each configured local source defaults to PROJECT\Du.db and PROJECT\Packages next to
            // the application folder. A source whose database file does not exist is skipped
            // without an error.
            foreach (var lds in options.LocalDataSources)
            {
                var projectDb = Environment.ExpandEnvironmentVariables(lds.ProjectDb
                                                                       ?? @"%DU_APPFOLDER%\..\PROJECT\Du.db");
                var projectFolder = Environment.ExpandEnvironmentVariables(lds.ProjectFolder
                                                                           ?? @"%DU_APPFOLDER%\..\PROJECT\Packages");
                if (!File.Exists(projectDb))
                {
                    continue;
                }

                // projectDb and projectFolder are declared inside the loop, so each registered
                // lambda captures its own paths. The display name falls back to ProjectFolder and
                // then to "?".
                builder.Register(ctx =>
                        new SourceEntry(new LocalDataAccess(new DatabaseGenerator(projectDb,
                                Environment.ExpandEnvironmentVariables(options.CacheFolder)),
                                ctx.Resolve<ILogger<LocalDataAccess>>()),
                            new LocalPackageFinder(ctx.Resolve<IFileSystem>(), projectFolder,
                                ctx.Resolve<IDuFileFactory>(),
                                ctx.Resolve<ISleeper>(),
                                ctx.Resolve<ILogger<LocalPackageFinder>>(),
                                Environment.ExpandEnvironmentVariables(options.CacheFolder), options.UseLocalCache), true, lds.DisplayName ?? lds.ProjectFolder ?? "?")
                    )
                    .AsSelf()
                    .SingleInstance();
            }

            // Receives every SourceEntry registered above, the web one and each local one whose
            // database was found.
            builder.Register(ctx =>
                    new DataAccessSelector(ctx.Resolve<IEnumerable<SourceEntry>>())
                )
                .As<IDataAccessSelector>()
                .SingleInstance();

            // Reading BIOS packages is turned on unless NoBios is set.
            builder.Register(ctx => new ClientDataAccess(ctx.Resolve<IDataAccessSelector>(),
                        ctx.Resolve<PackageFactory>(),
                        ctx.Resolve<IBiosPackageFactory>(), ctx.Resolve<ILogger<ClientDataAccess>>(),
                        !options.NoBios))
                .As<IClientDataAccess>().SingleInstance();
            builder.Register(ctx => new SystemReader(ctx.Resolve<ISystemAccess>(),
                    ctx.Resolve<IClientDataAccess>()))
                .As<ISystemReader>().SingleInstance();
            builder.Register(ctx =>
                    new EvaluatedPackageReader(ctx.Resolve<ILogger<EvaluatedPackageReader>>(), options.IgnoreInstallationStatus))
                .As<IEvaluatedPackageReader>().SingleInstance();
            builder.Register(ctx => new InstallablePackageReader(ctx.Resolve<ISystemReader>(),
                    ctx.Resolve<IEvaluatedPackageReader>()))
                .As<IInstallablePackageReader>().SingleInstance();
            builder.Register(ctx => new RegistryAccess()).As<IRegistryAccess>().SingleInstance();
            builder.Register(ctx => new ProcessHelper(ctx.Resolve<IFileFinder>())).As<IProcessHelper>().SingleInstance();
            builder.Register(ctx => new ToolRunner(ctx.Resolve<IProcessHelper>(), toolsFolder)).As<IToolRunner>()
                .SingleInstance();
            builder.Register(ctx => new HardwareScannerCache(ctx.Resolve<IToolRunner>(),
                    ctx.Resolve<ILogger<HardwareScannerCache>>()))
                .As<IHardwareScannerCache>().SingleInstance();
            builder.Register(ctx => new InstallationChecker()).As<IInstallationChecker>().SingleInstance();
            builder.Register(ctx => new Wmic(ctx.Resolve<ILogger<Wmic>>(),
                    ctx.Resolve<IProcessHelper>()))
                .As<IWmic>().SingleInstance();

            // A SystemInformation value in the options replaces the live WMIC-based reader with a
            // static one that returns that data.
            if (options.SystemInformation != null)
            {
                builder.Register(_ => new StaticSystemInformationReader(options.SystemInformation))
                    .As<ISystemInformationReader>()
                    .SingleInstance();
            }
            else
            {
                builder.Register(ctx => new SystemInformationReader(ctx.Resolve<IWmic>(),
                        ctx.Resolve<IInstallationChecker>(),
                        ctx.Resolve<ILogger<SystemInformationReader>>()))
                    .As<ISystemInformationReader>().SingleInstance();
            }

            // Registered only as its own type, not as ISystemAccess. In the non-reading case,
            // LoggingSystemAccess resolves this concrete type and wraps it.
            builder.Register(ctx =>
                    new SystemAccess(ctx.Resolve<ISystemInformationReader>(),
                        ctx.Resolve<IRegistryAccess>(),
                        ctx.Resolve<IHardwareScannerCache>()))
                .AsSelf().SingleInstance();

            // Both branches expand environment variables in the state file name. The default
            // points to state.json under %LOCALAPPDATA%.
            var stateFileName = options.StateFileName ?? @"%LOCALAPPDATA%\Pelvitia\DeskUpdate\state.json";
            // With ReadFromStateFile the system state is read from that file. Otherwise live
            // access is wrapped by LoggingSystemAccess, which is also given the file name.
            // HardwareScanner and SystemReader get whichever of the two is chosen here.
            if (options.ReadFromStateFile)
            {
                builder.Register(ctx =>
                        new ReadingSystemAccess(Environment.ExpandEnvironmentVariables(stateFileName)))
                    .As<ISystemAccess>().SingleInstance();
            }
            else
            {
                builder.Register(ctx =>
                        new LoggingSystemAccess(ctx.Resolve<ILogger<LoggingSystemAccess>>(),
                            ctx.Resolve<SystemAccess>(),
                            Environment.ExpandEnvironmentVariables(stateFileName)))
                    .As<ISystemAccess>().SingleInstance();
            }

            var container = builder.Build();

            var dataSelector = container.Resolve<IDataAccessSelector>();
            var sources = container.Resolve<IEnumerable<SourceEntry>>();

            // Web mode selects the first source that is not local, and any other mode selects the
            // first local one. If no matching source exists, NoProjectAvailable is thrown and
            // Main's catch turns it into the exit code.
            if (options.Web)
            {
                var web = sources.FirstOrDefault(it => !it.IsLocal);
                if (web == null)
                {
                    throw ErrorCodes.NoProjectAvailable();
                }

                dataSelector.SetAccess(web);
            }
            else
            {
                var local = sources.FirstOrDefault(it => it.IsLocal);
                if (local == null)
                {
                    throw ErrorCodes.NoProjectAvailable();
                }

                dataSelector.SetAccess(local);
            }

            return container;
        }

        /// <summary>
        /// An empty or whitespace Culture keeps the current UI culture. A name that is not a valid
        /// culture makes the CultureInfo constructor throw, and Main reports that as an error.
        /// </summary>
        private static CultureInfo SetupCulture(DuCmdOptions options)
        {
            var culture = string.IsNullOrWhiteSpace(options.Culture)
                ? Thread.CurrentThread.CurrentUICulture
                : new CultureInfo(options.Culture);
            Log.Logger.Information("Culture is {CultureName}", culture.Name);
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            // Setting the default culture as well makes threads created later, including
            // thread-pool work used by the async calls, use the chosen culture.
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            return culture;
        }

        private static DuCmdOptions ReadConfiguration()
        {
            // Builds configuration from the defaults plus the DUCMD-prefixed sources.
            var configuration = CommonConfiguration.Build("DUCMD", DefaultConfiguration);

            // The logger reads its level, sinks and enrichers from the Serilog section of the same
            // configuration.
            Log.Logger = new LoggerConfiguration().ReadFrom.Configuration(configuration).CreateLogger();

            // Binds only the DUCMD section into the options object. Command line values are
            // applied to it later by ProcessCommandLine.
            return CommonConfiguration.GetOptions<DuCmdOptions>(configuration.GetSection("DUCMD"));
        }

        /// <summary>
        /// Shared by Main's steps and the helper methods. They are assigned in Main: options by
        /// ReadConfiguration, _tmpFolder before it, and _services after command line parsing. The
        /// helpers that use _services must run after that assignment.
        /// </summary>
        private static DuCmdOptions _options;
        private static string _tmpFolder;

        /// <summary>
        /// Filled once by the static initializer, which also sets DU_APPFOLDER. If the folder is
        /// invalid, reading this field fails with a type initialization exception that wraps the
        /// ErrorCodes error.
        /// </summary>
        private static readonly string AppFolder = ReadAppFolder();
        private static ServiceCollection _services;
    }
}
