/*
 * Battery states of byte size, each a single bit except Unknown at 255.
 */
namespace Cyronor.Hardware
{
    public enum BatteryFlag : byte
    {
        High = 1,
        Low = 2,
        Critical = 4,
        Charging = 8,
        NoSystemBattery = 128,
        Unknown = 255
    }
}
