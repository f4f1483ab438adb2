/*
 * Creates a new working directory.
 */
namespace Cyronor.Base.Abstractions
{
    public interface IWorkingDirectoryFactory
    {
        IWorkingDirectory Create();
    }
}
