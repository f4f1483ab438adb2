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
            // Takes the text after the first hyphen of the culture name, "US" for en-US; a name
            // with no hyphen throws IndexOutOfRangeException.
            var result = string.Compare(_cultureInfo.Name.Split('-')[1], @is,
                StringComparison.InvariantCultureIgnoreCase) == 0;

            _log.LogDebug($"Current_Region: Compare {@is} to {_cultureInfo.Name.Split('-')[1]}: {result}");

            return result;
        }
    }
}
