/*
 * Reads typed values from the Windows registry and writes values by full key name. GetValue opens
 * the hive in the requested view through RegistryHelper and then opens the subkey. It converts
 * DWORD, QWORD and string values into int, long or string. A missing subkey or value yields null,
 * and any other value kind throws.
 */
using System;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Errors;
using Microsoft.Win32;

namespace Cyronor.Hardware
{
    public class RegistryAccess : IRegistryAccess
    {
        /// <summary>
        /// Sentinel passed as the default to RegistryKey.GetValue, so an absent value can be told
        /// apart by reference from any stored value.
        /// </summary>
        readonly object _missingValue = new object();

        public RegistryAccess()
        {
        }

        /// <summary>
        /// The base key is disposed on return while the subkey it opened stays open. The caller
        /// owns and disposes the subkey, which is null when the path does not exist.
        /// </summary>
        RegistryKey OpenSubKey(string rootKey, string subKeyName, string view)
        {
            using (var baseKey = RegistryKey
                .OpenBaseKey(RegistryHelper.ToRegistryHive(rootKey), RegistryHelper.TranslateRegistryView(view)))
                return baseKey.OpenSubKey(subKeyName);
        }

        public object GetValue(string rootKey, string subKeyName, string valueName, string view)
        {
            using RegistryKey subKey = OpenSubKey(rootKey, subKeyName, view);
            if (subKey == null) return null;

            object value = subKey.GetValue(valueName, _missingValue) ?? _missingValue;
            object result = null;
            var registryValue = new RegistryValue
            {
                RootKey = rootKey,
                SubKeyName = subKeyName,
                ValueName = valueName,
                View = view
            };

            if (value != _missingValue)
            {
                var kind = subKey.GetValueKind(valueName);
                switch (kind)
                {
                    case RegistryValueKind.DWord:
                        registryValue.ValueType = RegistryValue.VALUETYPE_DWORD;
                        registryValue.Value = ((int) value).ToString();
                        result = (int) value;
                        break;
                    case RegistryValueKind.QWord:
                        registryValue.ValueType = RegistryValue.VALUETYPE_QWORD;
                        registryValue.Value = ((long) value).ToString();
                        result = (long) value;
                        break;
                    // RegistryKey.GetValue returns ExpandString data with environment variables
                    // already expanded, so both kinds come back as plain strings.
                    case RegistryValueKind.ExpandString:
                    case RegistryValueKind.String:
                        registryValue.ValueType = RegistryValue.VALUETYPE_STRING;
                        registryValue.Value = (string) value;
                        result = (string) value;
                        break;
                    default:
                        throw ErrorCodes.UnsupportedRegistryType(kind.ToString());
                }
            }
            else
            {
                registryValue.ValueType = RegistryValue.VALUETYPE_NOTEXISTING;
                registryValue.Value = null;
            }

            return result;
        }

        /// <summary>
        /// Registry.SetValue needs a key name that starts with a full hive name such as
        /// HKEY_LOCAL_MACHINE, and TranslateRegistryKey produces that form from short names like
        /// HKLM.
        /// </summary>
        public void SetRegistryValue(string keyName, string valueName, object value)
        {
            Registry.SetValue(keyName, valueName, value);
        }
    }
}
