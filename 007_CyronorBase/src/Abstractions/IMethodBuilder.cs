/*
 * Builds a method either from a condition and method entries or by combining existing methods.
 */
using System.Collections.Generic;

namespace Cyronor.Base.Abstractions
{
    public interface IMethodBuilder
    {
        IMethod Build(ICondition condition, IEnumerable<MethodEntry> entries);

        IMethod Build(IEnumerable<IMethod> entries);
    }
}
