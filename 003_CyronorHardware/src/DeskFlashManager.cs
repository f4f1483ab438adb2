using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;
using Cyronor.Base.CommonConfiguration;
using Cyronor.Base.Errors;
using Cyronor.Base.Tools;
using Microsoft.Extensions.Logging;

namespace Cyronor.Hardware
{
    /// <summary>
    /// Installs a BIOS update from an extracted BIOS package: the package holds the BIOS updater
    /// DeskFlash.exe (in any subfolder), which is run in its own folder, with /silent when the
    /// options ask for a silent BIOS update. A BIOS update always needs a reboot.
    /// </summary>
    public class DeskFlashManager : IDeskFlashManager
    {
        public const string Updater = "DeskFlash.exe";
        public const string SilentArgument = "/silent";

        private readonly IProcessHelper _processHelper;
        private readonly ILogger<DeskFlashManager> _log;
        private readonly CommonOptions _options;

        public DeskFlashManager(IProcessHelper processHelper, ILogger<DeskFlashManager> log, CommonOptions options = null)
        {
            _processHelper = processHelper;
            _log = log;
            _options = options;
        }

        public async Task<MethodResult> InstallBiosFromFolder(string dirName)
        {
            var updater = Directory.Exists(dirName)
                ? Directory.GetFiles(dirName, "*", SearchOption.AllDirectories)
                    .FirstOrDefault(f => string.Equals(Path.GetFileName(f), Updater, StringComparison.OrdinalIgnoreCase))
                : null;
            if (updater == null)
            {
                throw ErrorCodes.NoValidBiosUpdaterFound(dirName);
            }

            var arguments = _options?.SilentBiosUpdate == true ? SilentArgument : "";
            _log.LogInformation($"Starting BIOS update {updater} {arguments}");
            int exitCode;
            try
            {
                exitCode = await _processHelper.LoggedRun(updater, arguments, Path.GetDirectoryName(updater),
                    line => _log.LogInformation(line), line => _log.LogWarning(line)).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                throw ErrorCodes.BiosUpdateFailed(e.Message, e);
            }

            if (exitCode != 0)
            {
                throw ErrorCodes.BiosUpdateFailed($"{Updater} returned {exitCode}");
            }

            return MethodResult.RebootRequired;
        }
    }
}
