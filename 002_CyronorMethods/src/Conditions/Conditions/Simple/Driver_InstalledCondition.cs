/*
 * Builds a deferred check that decides whether any non-Microsoft driver dated on or after a given
 * date exists for devices matching a named PCI id list. Evaluate only captures its arguments and
 * returns a function. When that function runs with an environment, it parses the date, looks up
 * the list, asks the hardware scanner for matching devices and inspects their driver nodes. Date
 * and list errors therefore surface when the returned function runs, not when Evaluate is called.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Errors;
using Cyronor.Base.Logging;
using Microsoft.Extensions.Logging;

// ReSharper disable PossibleMultipleEnumeration

namespace Cyronor.Methods.Conditions.Conditions.Simple
{
    public class Driver_InstalledCondition : ISimpleCondition
    {
        private readonly ILogger<Driver_InstalledCondition> _logger;
        private readonly IHardwareScanner _scanner;

        public Driver_InstalledCondition(ILogger<Driver_InstalledCondition> logger, IHardwareScanner scanner)
        {
            _logger = logger;
            _scanner = scanner;
        }

        /// <summary>
        /// Splits a date given in year-month-day order, so "2021-3-15" gives 2021, 3, 15. As an
        /// iterator it runs only when enumerated, which is when its errors are thrown. Any part
        /// count other than three, or a non-numeric part, throws IllegalDateFormat.
        /// </summary>
        private IEnumerable<int> ProcessDriverDate(string driverDate)
        {
            var dateParts = driverDate.Split('-');
            if (dateParts.Length != 3)
            {
                throw ErrorCodes.IllegalDateFormat(driverDate);
            }

            foreach (var datePart in dateParts)
            {
                if (!int.TryParse(datePart, out var item))
                {
                    throw ErrorCodes.IllegalDateFormat(driverDate);
                }

                yield return item;
            }
        }

        public Func<IConditionEnvironment, Task<bool>> Evaluate(
            string driverDate,
            string pciIdListRef,
            bool returnTrueIfNotFound = false)
        {
            return async package =>
            {
                _logger.LogInformation(
                    $"Calling DRIVER_INSTALLED for Package {package.SoftwareVariantId}: driverDate = {driverDate} pciIdListRef = {pciIdListRef}");

                var dateParts = ProcessDriverDate(driverDate).ToArray();
                DateTime dateTime;
                try
                {
                    // Parts that parse but form no real date, such as month 13 or day 31 in April,
                    // are rethrown as IllegalDateFormat with the original exception.
                    dateTime = new DateTime(dateParts[0], dateParts[1], dateParts[2]);
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    throw ErrorCodes.IllegalDateFormat(driverDate, ex);
                }

                var pciIdList = package.GetPCIIdList(pciIdListRef);
                if (pciIdList != null)
                {
                    return await CheckPciId(dateTime, pciIdList, returnTrueIfNotFound).ConfigureAwait(false);
                }

                throw ErrorCodes.UnknownPciIdList(pciIdListRef);
            };
        }

        private async Task<bool> CheckPciId(
            DateTime dateTime,
            IEnumerable<string> list,
            bool returnTrueIfNotFound)
        {
            var scanResult = await _scanner.FindIdsInDeviceInfo(list).ConfigureAwait(false);

            // When no device matches, the driver check cannot apply, so the caller's flag decides
            // the result.
            if (!scanResult.Any())
            {
                return returnTrueIfNotFound;
            }

            var result = NewerDriverNodeExists(scanResult.SelectMany(it => it.DriverNodes),
                dateTime);
            _logger.LogDebug(
                $"DRIVER_INSTALLED: - Requested date is {dateTime} - Result: {result}");
            return result;
        }

        private bool NewerDriverNodeExists(IEnumerable<IDriverNode> driverNodes, DateTime driverDate)
        {
            // Nodes whose provider is "Microsoft", in any case, are excluded. Each remaining
            // node's date string is parsed with invariant culture and compared inclusively.
            return driverNodes
                .Where(it => string.Compare(it.ProviderName, "Microsoft", ignoreCase: true) != 0)
                .Any(dn => DateTime.Parse(dn.DriverDate, CultureInfo.InvariantCulture) >= driverDate);
        }
    }
}
