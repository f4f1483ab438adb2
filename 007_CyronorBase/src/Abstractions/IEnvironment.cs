/*
 * Two environment flags: whether web access is allowed and whether the program is installed.
 */
namespace Cyronor.Base.Abstractions
{
    public interface IEnvironment
    {
        bool IsWebAccessAllowed { get; }

        bool IsInstalled { get; }
    }
}
