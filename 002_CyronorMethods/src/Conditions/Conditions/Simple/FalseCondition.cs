/*
 * Simple condition that always evaluates to false and takes no arguments.
 */
using Cyronor.Base.Abstractions;

namespace Cyronor.Methods.Conditions.Conditions.Simple
{
    public class FalseCondition : ISimpleCondition
    {
        public bool Evaluate()
        {
            return false;
        }
    }
}
