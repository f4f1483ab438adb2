/*
 * Creates a method from a single method entry.
 */
namespace Cyronor.Base.Abstractions
{
    public interface IMethodFactory
    {
        IMethod Create(MethodEntry entry);
    }
}
