/*
 * Reads a registry value from one backslash-separated path by splitting off the root key first.
 */
using System;
using System.Linq;

namespace Cyronor.Base.Abstractions
{
    public static class RegistryExtensions
    {
        public static object GetValue(this ISystemAccess @this, string key, string valueName, string view = "default", object defaultValue = null)
        {
            // "HKLM\Software\X" gives root "HKLM" and key "Software\X"; a path with no backslash
            // gives an empty key. A null result falls back to defaultValue.
            var parts = key.Split('\\');
            var rootKey = parts[0];
            var currentKey = string.Join("\\", parts.Skip(1));
            return @this.GetRegistryValue(rootKey, currentKey, valueName, view) ?? defaultValue;
        }
    }
}
