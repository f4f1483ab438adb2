/*
 * Builds a condition from a name and a read-only dictionary of string arguments.
 */
using System.Collections.Generic;

namespace Cyronor.Base.Abstractions
{
    public interface ISimpleConditionBuilder
    {
        ICondition BuildSimpleCondition(string name, IReadOnlyDictionary<string, string> arguments);
    }
}
