/*
 * Runs an install: once the process is confirmed elevated, it reads the installable packages,
 * narrows them with the caller's filter and hands them to the installer with two progress
 * callbacks. Download progress goes only to the log; install progress goes to the log and to the
 * given writer. The installer's result becomes the exit code, and any result other than NoReboot
 * makes the reboot manager act first.
 */
using Cyronor.Base.Abstractions;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Immutable;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ducmd.Commands {
    /// <summary>
    /// Installs all available packages
    /// </summary>
    class InstallCommand : IInstallCommand {
        private readonly IInstallablePackageReader _installablePackageReader;
        private readonly IPrepareAndInstall _installer;
        private readonly ILogger<InstallCommand> _log;
        private readonly IRebootManager _rebootManager;
        private readonly IElevationReader _elevationReader;
        /// <summary>
        /// Exit codes chosen by whoever builds the command, returned for the two outcomes of a
        /// finished install.
        /// </summary>
        private readonly int _returnCodeOnNoReboot;
        private readonly int _returnCodeOnReboot;

        public InstallCommand(
            IInstallablePackageReader installablePackageReader,
            IPrepareAndInstall installer,
            ILogger<InstallCommand> log,
            IRebootManager rebootManager,
            IElevationReader elevationReader,
            int returnCodeOnNoReboot,
            int returnCodeOnReboot
        ) {
            // Each dependency is checked here, so a missing one fails at construction instead of
            // midway through an install.
            _installablePackageReader = installablePackageReader ?? throw new ArgumentNullException(nameof(installablePackageReader));
            _installer = installer ?? throw new ArgumentNullException(nameof(installer));
            _log = log ?? throw new ArgumentNullException(nameof(log));
            _rebootManager = rebootManager ?? throw new ArgumentNullException(nameof(rebootManager));
            _elevationReader = elevationReader ?? throw new ArgumentNullException(nameof(elevationReader));
            _returnCodeOnNoReboot = returnCodeOnNoReboot;
            _returnCodeOnReboot = returnCodeOnReboot;
        }

        /// <returns>
        /// 0 no reboot required
        /// 300 (returnCodeOnReboot) reboot required
        /// </returns>
        public async Task<int> Run(TextWriter outStream, IPackageFilter packageFilter) {
            // Without elevation nothing is read or installed; the message goes to standard error
            // and 9097 is returned instead of either configured code.
            if (!_elevationReader.IsElevated()) {
                await Console.Error.WriteLineAsync("DUCMD requires administrative privileges. Please use an elevated command prompt.");
                return 9097;
            }

            ImmutableList<IPackageNode> packages = await _installablePackageReader.Read();
            var filteredPackages = await packageFilter.Filter(packages);

            CancellationTokenSource src = new CancellationTokenSource();
            CancellationToken ct = src.Token;

            var result = await _installer.PackageHandler(
                filteredPackages,
                (progress, msg) => _log.LogInformation("Downloaded {Message}, {Progress}% completed", msg, progress),
                (progress, msg) => {
                    // Progress -2 marks the end and -1 the start of a package; any other value is
                    // a percentage, so 40 for package X prints Installed X, 40% completed.
                    string installMessage = progress.Progress switch {
                        -2 => "Installation completed",
                        -1 => $"Starting installation of {msg}",
                        _ => $"Installed {msg}, {progress.Progress}% completed",
                    };
                    _log.LogInformation("{InstallMessage}", installMessage);
                    outStream.WriteLine(installMessage);
                },
                ct
            );

            // Every other result is treated as needing a reboot: HandleReboot is called with true
            // before the reboot code is returned.
            if (result == MethodResult.NoReboot)
                return _returnCodeOnNoReboot;

            _rebootManager.HandleReboot(true);
            return _returnCodeOnReboot;
        }
    }
}
