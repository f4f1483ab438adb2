/*
 * Wraps a delegate as an ICondition, so Eval simply invokes it with the given environment. The
 * synchronous constructor adapts a bool-returning delegate by wrapping each result in a completed
 * task.
 */
using System;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;

namespace Cyronor.Methods.Conditions
{
    internal class SimpleCondition : ICondition
    {
        private readonly Func<IConditionEnvironment, Task<bool>> _fn;

        public SimpleCondition(Func<IConditionEnvironment, Task<bool>> fn)
        {
            _fn = fn;
        }

        public SimpleCondition(Func<IConditionEnvironment, bool> fn)
        {
            _fn = p => Task.FromResult(fn(p));
        }

        public Task<bool> Eval(IConditionEnvironment package)
        {
            return _fn(package);
        } 
    }
}
