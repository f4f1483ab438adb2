/*
 * Splits a backslash-separated path into a registry key and a value name, then reports whether
 * that value can be read.
 */
using System;
using System.IO;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Errors;

namespace Cyronor.Methods.Conditions.Conditions.Simple
{
    public class Registry_Key_ExistsCondition : ISimpleCondition
    {
        private readonly ISystemAccess _systemAccess;

        public Registry_Key_ExistsCondition(ISystemAccess registryAccess)
        {
            _systemAccess = registryAccess ?? throw new ArgumentNullException(nameof(registryAccess));
        }

        private bool EvalHelper(string @is)
        {
            if (string.IsNullOrEmpty(@is))
            {
                throw ErrorCodes.IllegalParameter(@is);
            }

            // For "A\\B\\C" the path is "A\\B" and the name is "C", and doubled backslashes before
            // the name are trimmed from the path. With no backslash, the whole text is the name
            // and the path is null.
            var separator = @is.LastIndexOf('\\');
            var registryValue = @is.Substring(separator + 1);
            var registryPath = separator < 0 ? null : @is.Substring(0, separator).TrimEnd('\\');
            return _systemAccess.GetValue(registryPath, registryValue) != null;
        }

        public bool Evaluate(string @is)
        {
            return EvalHelper(@is);
        }
    }
}
