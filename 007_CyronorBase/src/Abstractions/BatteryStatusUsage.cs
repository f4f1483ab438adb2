/*
 * Tells IBatteryStatusReader whether the check is for an install or another use.
 */
namespace Cyronor.Base.Abstractions
{
    public enum BatteryStatusUsage
    {
        Install = 0,
        Other = 1
    }
}
