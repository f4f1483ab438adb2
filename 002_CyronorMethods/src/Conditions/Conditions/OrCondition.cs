/*
 * Combines sub-conditions with logical OR. It evaluates them in list order and returns true at the
 * first one that holds, so the rest are skipped.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;

namespace Cyronor.Methods.Conditions.Conditions
{
    public class OrCondition : ICondition
    {
        public OrCondition(IEnumerable<ICondition> subConditions)
        {
            SubConditions = subConditions.ToImmutableList();
        }

        public ImmutableList<ICondition> SubConditions { get; }

        public async Task<bool> Eval(IConditionEnvironment package)
        {
            foreach (var subCondition in SubConditions)
            {
                if (await subCondition.Eval(package).ConfigureAwait(false))
                {
                    return true;
                }
            }

            // Reached only when every sub-condition is false or the list is empty, so an OR of
            // nothing is false.
            return false;
        }
    }
}
