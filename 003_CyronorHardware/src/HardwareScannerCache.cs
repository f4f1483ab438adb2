/*
 * Runs the scanner tool at most once per instance and shares the resulting task, so every caller
 * of HardwareInfo awaits the same scan and gets either the same HardwareInfo or the same failure.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Errors;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Cyronor.Hardware
{
    /// <summary>
    /// Runs the hardware-scan tool of the tools folder once, on first use, and keeps the
    /// HardwareInfo that it prints as JSON on its standard output.
    /// </summary>
    public class HardwareScannerCache : IHardwareScannerCache
    {
        public const string ScannerTool = "hwscan.exe";

        private readonly IToolRunner _toolRunner;
        private readonly ILogger<HardwareScannerCache> _log;
        /// <summary>
        /// Holds the task rather than the result. A scan that fails leaves a faulted task here, and
        /// each later await rethrows that error without running the tool again.
        /// </summary>
        private readonly Lazy<Task<HardwareInfo>> _hardwareInfo;

        public HardwareScannerCache(IToolRunner toolRunner, ILogger<HardwareScannerCache> log)
        {
            _toolRunner = toolRunner;
            _log = log;
            _hardwareInfo = new Lazy<Task<HardwareInfo>>(Scan);
        }

        public Task<HardwareInfo> HardwareInfo => _hardwareInfo.Value;

        private async Task<HardwareInfo> Scan()
        {
            try
            {
                var (result, output, error) = await _toolRunner
                    .RunTool(ScannerTool, "", null, Encoding.UTF8, Encoding.UTF8).ConfigureAwait(false);
                if (result != 0)
                {
                    // Thrown inside the try, so the catch below logs it and wraps it like any
                    // other failure.
                    throw new Exception($"{ScannerTool} returned {result}: {error}");
                }

                // JSON output of null gives a null HardwareInfo, which is returned as it is; the
                // count below and the scanner's device lookup both treat it as no devices.
                var hardwareInfo = JsonConvert.DeserializeObject<HardwareInfo>(output);
                _log.LogInformation($"Hardware scan found {hardwareInfo?.DeviceInfo?.Length ?? 0} devices");
                return hardwareInfo;
            }
            catch (Exception e)
            {
                _log.LogError(e, "Hardware scan failed");
                throw ErrorCodes.FailedToRunHardwareScanner(e);
            }
        }
    }
}
