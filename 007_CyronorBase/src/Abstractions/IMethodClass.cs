/*
 * Creates a method instance from an immutable dictionary of string arguments.
 */
using System.Collections.Immutable;

namespace Cyronor.Base.Abstractions
{
    public interface IMethodClass
    {
        IMethod GetInstance(ImmutableDictionary<string, string> arguments);
    }
}
