/*
 * Reports whether the program is installed.
 */
namespace Cyronor.Base.Abstractions
{
    public interface IInstallationChecker
    {
        bool IsInstalled { get; }
    }
}
