/*
 * Walks the InnerException chain to the deepest exception, returning the argument itself when it
 * has none; a null argument throws.
 */
using System;

namespace Cyronor.Base.Tools
{
    public static class ExceptionExtensions
    {
        public static Exception InnerMost(this Exception @this)
        {
            var x = @this;

            while (x.InnerException != null)
                x = x.InnerException;

            return x;
        }
    }
}
