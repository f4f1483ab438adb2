/*
 * Outcome of a method: NoReboot (0, the default), RebootRequired (1) or ShutdownRequired (2).
 */
namespace Cyronor.Base.Abstractions
{
    public enum MethodResult
    {
        NoReboot,
        RebootRequired,
        ShutdownRequired
    }
}
