/*
 * System-level access: reads extended system information, gets and sets registry values, and
 * exposes hardware info as an awaitable task.
 */
using System.Threading.Tasks;

namespace Cyronor.Base.Abstractions
{
    public interface ISystemAccess
    {
        Task<SystemInformationEx> ReadSystemInformation();

        object GetRegistryValue(string rootKey, string subKeyName, string valueName, string view);

        void SetRegistryValue(string keyName, string valueName, object value);

        Task<HardwareInfo> HardwareInfo { get; }
    }
}
