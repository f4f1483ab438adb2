/*
 * Contract for making sure only one instance of the program runs.
 */
namespace Cyronor.Base.Abstractions
{
    public interface IInstanceChecker
    {
        void EnsureSingleInstance();
    }
}
