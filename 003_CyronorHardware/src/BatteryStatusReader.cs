using System.Runtime.InteropServices;
using Cyronor.Base.Abstractions;

namespace Cyronor.Hardware
{
    /// <summary>
    /// Reads the power source with GetSystemPowerStatus: running on battery is not OK unless the
    /// battery is to be ignored. A status that can't be read does not block.
    /// </summary>
    public class BatteryStatusReader : IBatteryStatusReader
    {
        private readonly bool _ignoreBattery;

        public BatteryStatusReader(bool ignoreBattery)
        {
            _ignoreBattery = ignoreBattery;
        }

        public bool IsBatteryStatusOk(BatteryStatusUsage usage)
        {
            if (_ignoreBattery || !GetSystemPowerStatus(out var status))
            {
                return true;
            }

            return status.ACLineStatus != ACLineStatus.Offline;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct SYSTEM_POWER_STATUS
        {
            public ACLineStatus ACLineStatus;
            public BatteryFlag BatteryFlag;
            public byte BatteryLifePercent;
            public byte SystemStatusFlag;
            public int BatteryLifeTime;
            public int BatteryFullLifeTime;
        }

        [DllImport("kernel32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetSystemPowerStatus(out SYSTEM_POWER_STATUS lpSystemPowerStatus);
    }
}
