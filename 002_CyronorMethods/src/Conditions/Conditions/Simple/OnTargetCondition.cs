using Cyronor.Base.Abstractions;

namespace Cyronor.Methods.Conditions.Conditions.Simple
{
    /// <summary>
    /// Always true, with no arguments.
    /// </summary>
    public class OnTargetCondition : ISimpleCondition
    {
        public bool Evaluate()
        {
            return true;
        }
    }
}
