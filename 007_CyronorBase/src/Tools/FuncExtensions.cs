/*
 * Chains two async functions: f's awaited result feeds g, and awaitv decides whether the final
 * await resumes on the captured context.
 */
using System;
using System.Threading.Tasks;

namespace Cyronor.Base.Tools
{
    public static class FuncExtensions
    {
        public static Func<TA, Task<TC>> AndThen<TA, TB, TC>(this Func<TA, Task<TB>> f, Func<TB, Task<TC>> g, bool awaitv = false)
        {
            return async ta => await g.Invoke(await f.Invoke(ta).ConfigureAwait(false)).ConfigureAwait(awaitv);
        }
    }
}
