/*
 * Renders a method entry as name, arguments and order, e.g. "Install(a:1,b:2)[3]", or
 * "Install()[3]" when it has no arguments.
 */
using System.Linq;

using Cyronor.Base.Abstractions;

namespace Cyronor.Base.DataAdapter
{
    public static class MethodEntryExtensions
    {
        public static string Format(this MethodEntry @this)
        {
            return $"{@this.Name}({@this.Arguments.Aggregate("", (acc, kvp) => acc + kvp.Key + ":" + kvp.Value + ",").TrimEnd(',')})[{@this.Order}]";
        }
    }
}
