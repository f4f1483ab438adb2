/*
 * Scheduled scan choices and proxy modes; both enums start at 0, so ScheduleScanNone and NONE are
 * their default values.
 */
namespace Cyronor.Base.CommonConfiguration
{
    public enum ScheduleScanType
    {
        ScheduleScanNone,
        ScheduleScanInitial,
        ScheduleScanDefault,
        ManualTrue,
        ManualFalse
    }

    public enum ProxyType
    {
        NONE,
        WINDOWS,
        MANUAL,
        AUTOCONFIG
    }
}
