/*
 * Holds one registry value as a root, subkey, name and view, with its content encoded as a string
 * and a numeric type code. The ToObject extension turns that string back into an int, long, string
 * or null according to the code.
 */
using System;
using Cyronor.Base.Errors;

namespace Cyronor.Hardware
{
    public class RegistryValue
    {
        public const int VALUETYPE_NOTEXISTING = 0;
        public const int VALUETYPE_DWORD = 1;
        public const int VALUETYPE_QWORD = 2;
        public const int VALUETYPE_EXPANDSTRING = 3;
        public const int VALUETYPE_STRING = 4;

        public int RegistryValueId { get; set; }

        public string RootKey { get; set; }

        public string SubKeyName { get; set; }

        public string ValueName { get; set; }

        public string View { get; set; }

        public string Value { get; set; }

        public int ValueType { get; set; }
    }

    public static class RegistryValueExtensions
    {
        /// <summary>
        /// For example, ValueType 1 with Value "42" gives the int 42. A code outside 0 to 4 throws,
        /// and text that fails to parse throws from Parse.
        /// </summary>
        public static object ToObject(this RegistryValue @this)
        {
            switch (@this.ValueType)
            {
                case RegistryValue.VALUETYPE_DWORD:
                    return Int32.Parse(@this.Value);
                case RegistryValue.VALUETYPE_QWORD:
                    return Int64.Parse(@this.Value);
                case RegistryValue.VALUETYPE_EXPANDSTRING:
                case RegistryValue.VALUETYPE_STRING:
                    return @this.Value;
                case RegistryValue.VALUETYPE_NOTEXISTING:
                    return null;
            }

            throw ErrorCodes.UnsupportedRegistryType(@this.ValueType.ToString());
        }
    }
}
