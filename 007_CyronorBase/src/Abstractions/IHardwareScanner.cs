/*
 * Hardware lookup: device info for a set of ids and an installed check for one id;
 * IHardwareScannerCache exposes HardwareInfo as a Task, which several callers can await.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;

namespace Cyronor.Base.Abstractions
{
    public interface IHardwareScanner
    {
        Task<IEnumerable<DeviceInfo>> FindIdsInDeviceInfo(IEnumerable<string> ids);

        Task<bool> IsInstalled(string id);
    }

    public interface IHardwareScannerCache
    {
        Task<HardwareInfo> HardwareInfo { get; }
    }
}
