/*
 * Queries a string value by class name and name.
 */
namespace Cyronor.Base.Abstractions
{
    public interface IWmic
    {
        string Query(string className, string name);
    }
}
