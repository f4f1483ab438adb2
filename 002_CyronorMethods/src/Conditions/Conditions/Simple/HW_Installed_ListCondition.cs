/*
 * Builds a deferred check that is true when any id in a named PCI id list is reported installed.
 * Each id is handed to an internally created hardware-installed condition that shares the given
 * scanner. The list is looked up from the environment only when the returned function runs.
 */
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Errors;
using Cyronor.Base.Logging;
using Microsoft.Extensions.Logging;

namespace Cyronor.Methods.Conditions.Conditions.Simple
{
    public class HW_Installed_ListCondition : ISimpleCondition
    {
        private readonly HW_InstalledCondition _hwInstalled;
        private readonly ILogger<HW_Installed_ListCondition> _logger;

        public HW_Installed_ListCondition(ILoggerFactory loggerFactory, IHardwareScanner hardwareTree)
        {
            _hwInstalled = new HW_InstalledCondition(loggerFactory.CreateLogger<HW_InstalledCondition>(),
                hardwareTree);
            _logger = loggerFactory.CreateLogger<HW_Installed_ListCondition>();
        }

        public System.Func<IConditionEnvironment, Task<bool>> Evaluate(
            string pciIdListRef,
            bool needsRescan = false,
            bool prefixmatch = true)
        {
            return async package =>
            {
                // An unknown list name throws UnknownPciIdList, while an empty list yields false.
                var pciIdList = package.GetPCIIdList(pciIdListRef);

                if (pciIdList != null)
                {
                    var rescan = needsRescan;
                    foreach (var pciid in pciIdList)
                    {
                        // Ids are checked one at a time in list order, and the search stops at the
                        // first installed one.
                        if (await _hwInstalled.Evaluate(pciid, rescan, prefixmatch).ConfigureAwait(false))
                        {
                            return true;
                        }

                        // Only rescan on the first iteration
                        rescan = false;
                    }

                    return false;
                }

                throw ErrorCodes.UnknownPciIdList(pciIdListRef);
            };
        }
    }
}
