/*
 * Contract for a condition that evaluates to true or false, asynchronously, against an
 * IConditionEnvironment.
 */
using System.Threading.Tasks;

namespace Cyronor.Base.Abstractions
{
    public interface ICondition
    {
        Task<bool> Eval(IConditionEnvironment package);
    }
}
