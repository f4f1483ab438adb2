/*
 * Reports whether the current process runs elevated.
 */
namespace Cyronor.Base.Abstractions
{
    public interface IElevationReader
    {
        bool IsElevated();
    }
}
