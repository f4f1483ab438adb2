/*
 * Installs a driver package from an INF path. Depending on a constructor flag, it either runs a
 * helper executable from the application folder or calls DiInstallDriver in newdev.dll directly.
 * The public method wraps the blocking worker in a task. The result is the native reboot flag, or
 * whether the helper exited with code 1.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using System.Runtime.InteropServices;
using System.IO;

using Cyronor.Base.Abstractions;
using Cyronor.Base.Errors;

namespace Cyronor.Base.Tools
{
    public class DriverInstaller: IDriverInstaller
    {
        private readonly ILogger<DriverInstaller> _log;
        private readonly IProcessHelper _processHelper;
        private readonly string _appFolder;
        private readonly bool _useExecutable;
        public DriverInstaller(ILogger<DriverInstaller> log, IProcessHelper processHelper, string appFolder, bool useExecutable)
        {
            // An empty folder is rejected early because the helper path is later built from it.
            if (String.IsNullOrEmpty(appFolder))
            {
                throw new ArgumentException("Illegal value", nameof(appFolder));
            }

            _log = log;
            _processHelper = processHelper;
            _appFolder = appFolder;
            _useExecutable = useExecutable;
        }

        public Task<bool> DiInstallDriver(string fullInfPath)
        {
            return new Func<bool>(() => WorkerThread(fullInfPath))
                .AsTask();
        }

        private bool WorkerThread(string fullInfPath)
        {
            bool result;

            if (_useExecutable)
            {
                _log.LogDebug("Using external driver installer");
                var helper = Path.Combine(_appFolder, "ducmd.exe");

                // Removes every double quote from the path before wrapping it in quotes, so it
                // stays one argument; a null path becomes an empty quoted argument.
                var arguments =
                    $"/installdriver \"{fullInfPath?.Replace("\"", string.Empty)}\"";

                // The predicate lets CheckedRun accept only exit codes 0 and 1. Result blocks this
                // worker until the run ends, and the method reports true only when Item1 is 1.
                result =
                    _processHelper.CheckedRun(helper, arguments, null, n => n >= 0 && n <= 1).Result.Item1 == 1;
            }
            else
            {
                _log.LogDebug($"DiInstallDriver: Installing {fullInfPath}");

                // DriverInstallForce is always passed. On a false return, the Win32 error code and
                // its system message text go into a DriverInstallationError.
                if (!DiInstallDriver(IntPtr.Zero, fullInfPath, (uint) DriverInstallFlags.DriverInstallForce, out result))
                {
                    var error = (int) GetLastError();
                    _log.LogDebug(string.Format("Failed to install {0} : {1}", fullInfPath, error));
                    throw ErrorCodes.DriverInstallationError(fullInfPath, error, new System.ComponentModel.Win32Exception(error).Message);
                }
            }

            return result;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint GetLastError();

        [DllImport("newdev.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool DiInstallDriver([In] IntPtr hwndParent, [In] string FullInfPath, [In] uint Flags, out bool NeedReboot);
    }
}
