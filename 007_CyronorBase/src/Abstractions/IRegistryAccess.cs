/*
 * Reads a registry value by root key, subkey, value name and view, and writes a value by key and
 * value name.
 */
namespace Cyronor.Base.Abstractions
{
    public interface IRegistryAccess
    {
        object GetValue(string rootKey, string subKeyName, string valueName, string view);

        void SetRegistryValue(string keyName, string valueName, object value);
    }
}
