using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;
using Microsoft.Extensions.Logging;

namespace Cyronor.Hardware
{
    /// <summary>
    /// Looks up hardware IDs in the devices of the cached hardware scan. An ID matches a device
    /// whose hardware ID starts with it, ignoring case, so "PCI\VEN_8086&amp;DEV_1234" finds
    /// "PCI\VEN_8086&amp;DEV_1234&amp;SUBSYS_…"; compatible IDs count only when useCompatibleIds is set.
    /// </summary>
    public class HardwareScanner : IHardwareScanner
    {
        private readonly ILogger<HardwareScanner> _log;
        private readonly ISystemAccess _systemAccess;
        private readonly bool _useCompatibleIds;

        public HardwareScanner(ILogger<HardwareScanner> log, ISystemAccess systemAccess, bool useCompatibleIds)
        {
            _log = log;
            _systemAccess = systemAccess;
            _useCompatibleIds = useCompatibleIds;
        }

        public async Task<IEnumerable<DeviceInfo>> FindIdsInDeviceInfo(IEnumerable<string> ids)
        {
            var idList = ids.ToList();
            var hardwareInfo = await _systemAccess.HardwareInfo.ConfigureAwait(false);
            var devices = (hardwareInfo?.DeviceInfo ?? new DeviceInfo[0])
                .Where(device => DeviceIds(device).Any(deviceId =>
                    idList.Any(id => deviceId.StartsWith(id, StringComparison.OrdinalIgnoreCase))))
                .ToList();
            _log.LogDebug($"Found {devices.Count} devices for {string.Join(", ", idList)}");
            return devices;
        }

        public async Task<bool> IsInstalled(string id)
        {
            return (await FindIdsInDeviceInfo(new[] { id }).ConfigureAwait(false)).Any();
        }

        private IEnumerable<string> DeviceIds(DeviceInfo device)
        {
            var ids = device.HardwareIds ?? new string[0];
            return _useCompatibleIds ? ids.Concat(device.CompatibleIds ?? new string[0]) : ids;
        }
    }
}
