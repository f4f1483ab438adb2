/*
 * Pairs a condition with a method.
 */
namespace Cyronor.Base.Abstractions
{
    public interface IMethodExpression
    {
        ICondition Condition { get; }

        IMethod Method { get; }
    }
}
