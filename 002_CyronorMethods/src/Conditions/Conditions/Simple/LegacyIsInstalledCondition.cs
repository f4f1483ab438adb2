/*
 * Reads a string value under HKEY_LOCAL_MACHINE and reports whether it sorts after the given value
 * by invariant-culture comparison.
 */
using System;
using System.IO;
using Cyronor.Base.Abstractions;
using Microsoft.Extensions.Logging;

namespace Cyronor.Methods.Conditions.Conditions.Simple
{
    public class LegacyIsInstalledCondition : ISimpleCondition
    {
        private readonly ISystemAccess _systemAccess;

        public LegacyIsInstalledCondition(ISystemAccess systemAccess)
        {
            _systemAccess = systemAccess;
        }

        public bool Evaluate(string Key, string ValueName, string Value)
        {
            var key = "HKEY_LOCAL_MACHINE\\" + Key;
            var value = _systemAccess.GetValue(key, ValueName) as string;

            // A missing or non-string value becomes null, which never sorts after anything, so the
            // result is false.
            return string.Compare(value, Value, StringComparison.InvariantCulture) > 0;
        }
    }
}
