/*
 * Asks the hardware scanner whether the device identified by @is is installed and returns the
 * scanner's answer.
 */
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;
using Cyronor.Methods.Conditions;
using Microsoft.Extensions.Logging;

namespace Cyronor.Methods.Conditions.Conditions.Simple
{
    /// <summary>
    /// Will walk the hardware tree to determine if hardware is installed.
    /// </summary>
    public class HW_InstalledCondition : ISimpleCondition
    {
        private readonly ILogger<HW_InstalledCondition> _logger;
        private readonly IHardwareScanner _hardwareScanner;

        public HW_InstalledCondition(ILogger<HW_InstalledCondition> logger, IHardwareScanner hardwareTree)
        {
            _hardwareScanner = hardwareTree;
            _logger = logger;
        }

        /// <summary>
        /// The scanner's awaited result is returned unchanged, and any exception from the scanner
        /// propagates to the caller.
        /// </summary>
        public async Task<bool> Evaluate(string @is, bool needsRescan = false, bool prefixMatch = true)
        {
            return await _hardwareScanner.IsInstalled(@is).ConfigureAwait(false);
        }
    }
}
