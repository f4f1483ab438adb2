/*
 * Factory for data contexts; the covariant out T lets a generator of a derived context stand where
 * a base context type is expected.
 */
namespace Cyronor.Base.Abstractions
{
    public interface IDatabaseGenerator<out T>
    {
        T CreateDataContext();
    }
}
