/*
 * Compiles and invokes a lambda to get an argument's value. On null it throws
 * ArgumentNullException named after the member the lambda reads.
 */
using System;
using System.Linq.Expressions;

namespace Cyronor.Base.Tools
{
    public static class NullUtils
    {
        public static T ArgumentNotNull<T>(Expression<Func<T>> expr)
        {
            var compiled = expr.Compile();
            var val = compiled();

            if (val == null) {
                if (expr is LambdaExpression le && le.Body is MemberExpression me) {
                    // For a captured parameter, as in () => name, the body reads a closure field,
                    // so the reported name is "name".
                    throw new ArgumentNullException(me.Member.Name);
                }

                throw new ArgumentNullException();
            }

            return val;
        }
    }
}
