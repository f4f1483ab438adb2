/*
 * Passes each ISystemAccess call straight to a dedicated service: system information to the
 * reader, registry reads and writes to the registry access, and hardware info to the hardware
 * scanner cache. It holds no state of its own, so it is the plain source that a logging wrapper
 * can sit in front of.
 */
using Cyronor.Base.Abstractions;

using System.Threading.Tasks;

namespace Cyronor.Base.DataAdapter
{
    public class SystemAccess : ISystemAccess
    {
        public SystemAccess(ISystemInformationReader systemInformationReader, IRegistryAccess registryAccess, IHardwareScannerCache hardwareScannerCache)
        {
            _systemInformationReader = systemInformationReader;
            _registryAccess = registryAccess;
            _hardwareScannerCache = hardwareScannerCache;
        }

        readonly ISystemInformationReader _systemInformationReader;
        readonly IRegistryAccess _registryAccess;
        readonly IHardwareScannerCache _hardwareScannerCache;

        /// <summary>
        /// The cache is asked on every access, so callers get whatever task it currently holds.
        /// </summary>
        public Task<HardwareInfo> HardwareInfo => _hardwareScannerCache.HardwareInfo;

        public Task<SystemInformationEx> ReadSystemInformation()
        {
            return _systemInformationReader.Read();
        }

        public object GetRegistryValue(string rootKey, string subKeyName, string valueName, string view)
        {
            return _registryAccess.GetValue(rootKey, subKeyName, valueName, view);
        }

        public void SetRegistryValue(string keyName, string valueName, object value)
        {
            _registryAccess.SetRegistryValue(keyName, valueName, value);
        }
    }
}
