/*
 * Combines sub-conditions with logical AND. It evaluates them in list order against one shared
 * environment and stops at the first false result, so the conditions after it are never evaluated.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;

namespace Cyronor.Methods.Conditions.Conditions
{
    public class AndCondition : ICondition
    {
        public AndCondition(IEnumerable<ICondition> subConditions)
        {
            SubConditions = subConditions.ToImmutableList();
        }

        public ImmutableList<ICondition> SubConditions { get; }

        public async Task<bool> Eval(IConditionEnvironment package)
        {
            foreach (var subCondition in SubConditions)
            {
                if (!await subCondition.Eval(package).ConfigureAwait(false))
                {
                    return false;
                }
            }

            // Also reached for an empty list, so an AND of nothing is true.
            return true;
        }
    }
}
