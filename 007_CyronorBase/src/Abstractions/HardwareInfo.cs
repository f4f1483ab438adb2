/*
 * Holds a machine's device list together with its WMI data.
 */
namespace Cyronor.Base.Abstractions
{
    public class HardwareInfo
    {
        public DeviceInfo[] DeviceInfo { get; set; }
        public WmiInfo WmiInfo { get; set; }
    }
}
