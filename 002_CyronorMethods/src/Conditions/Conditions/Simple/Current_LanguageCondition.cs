/*
 * Checks whether the injected culture's two-letter ISO language code matches the requested code,
 * ignoring case, and logs each comparison at debug level.
 */
using System;
using System.Globalization;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Logging;
using Microsoft.Extensions.Logging;

namespace Cyronor.Methods.Conditions.Conditions.Simple
{
    public class Current_LanguageCondition : ISimpleCondition
    {
        private readonly CultureInfo _cultureInfo;
        private readonly ILogger<Current_LanguageCondition> _log;

        public Current_LanguageCondition(ILogger<Current_LanguageCondition> logger, CultureInfo cultureInfo)
        {
            _cultureInfo = cultureInfo;
            _log = logger;
        }

        public bool Evaluate(string @is)
        {
            // For culture de-DE the code is "de", so @is "DE" matches, while a full culture name
            // such as "de-DE" does not.
            var result = string.Compare(_cultureInfo.TwoLetterISOLanguageName, @is,
                StringComparison.InvariantCultureIgnoreCase) == 0;
            _log.LogDebug(
                $"Current_Language: Compare {@is} to {_cultureInfo.TwoLetterISOLanguageName}: {result}");
            return result;
        }
    }
}
