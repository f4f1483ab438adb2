using System;
using System.Globalization;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Logging;
using Microsoft.Extensions.Logging;

namespace Cyronor.Methods.Conditions.Conditions.Simple
{
    public class Current_RegionCondition : ISimpleCondition
    {
        private readonly CultureInfo _cultureInfo;
        private readonly ILogger<Current_RegionCondition> _log;

        public Current_RegionCondition(ILogger<Current_RegionCondition> logger, CultureInfo cultureInfo)
        {
            _cultureInfo = cultureInfo;
            _log = logger;
        }

        public bool Evaluate(string @is)
        {
            // Takes the text after the last hyphen of the culture name, "US" for en-US and "TW" for
            // zh-Hant-TW; a name with no hyphen throws IndexOutOfRangeException.
            var parts = _cultureInfo.Name.Split('-');
            var region = parts[Math.Max(1, parts.Length - 1)];
            var result = string.Compare(region, @is,
                StringComparison.InvariantCultureIgnoreCase) == 0;

            _log.LogDebug($"Current_Region: Compare {@is} to {region}: {result}");

            return result;
        }
    }
}
