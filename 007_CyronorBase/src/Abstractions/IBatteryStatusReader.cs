/*
 * Reports whether the battery state permits the given kind of operation.
 */
namespace Cyronor.Base.Abstractions
{
    public interface IBatteryStatusReader
    {
        bool IsBatteryStatusOk(BatteryStatusUsage usage);
    }
}
