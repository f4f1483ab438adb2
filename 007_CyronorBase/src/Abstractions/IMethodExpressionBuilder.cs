/*
 * Combines condition and method pairs into a single method.
 */
using System.Collections.Generic;

namespace Cyronor.Base.Abstractions
{
    public interface IMethodExpressionBuilder
    {
        IMethod Build(IEnumerable<IMethodExpression> expressions);
    }
}
