/*
 * Turns a condition string into an ICondition that can be evaluated later.
 */
namespace Cyronor.Base.Abstractions
{
    public interface IConditionParser
    {
        ICondition Parse(string value);
    }
}
