/*
 * Minimal package contract: display name, methods, reboot flag, version and size, plus the
 * condition environment it extends.
 */
namespace Cyronor.Base.Abstractions
{
    public interface IBasePackage : IConditionEnvironment
    {
        string DisplayName { get; }
        IMethod Methods { get; }
        bool RebootAfter { get; }
        string Version { get; }
        long Size { get; }
    }
}
