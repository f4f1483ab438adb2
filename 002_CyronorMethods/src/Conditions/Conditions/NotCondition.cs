/*
 * Inverts the awaited result of one wrapped condition and hands it the same environment unchanged;
 * exceptions from the wrapped condition propagate as they are.
 */
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;

namespace Cyronor.Methods.Conditions.Conditions
{
    public class NotCondition : ICondition
    {
        public NotCondition(ICondition subCondition)
        {
            SubCondition = subCondition;
        }

        public ICondition SubCondition { get; }

        public async Task<bool> Eval(IConditionEnvironment package)
        {
            return !await SubCondition.Eval(package).ConfigureAwait(false);
        }
    }
}
