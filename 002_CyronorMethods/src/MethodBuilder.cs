/*
 * Turns method entries into one composite method that runs only when a condition holds. Build
 * resolves each entry through the injected factory in ascending Order, and JoinedMethods runs the
 * resulting methods one after another on the same package, folding their results with Chain. The
 * second Build overload puts ready-made methods behind the condition that the constructor parses
 * from "@true()".
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Cyronor.Base.Abstractions;

namespace Cyronor.Methods
{
    public class MethodBuilder : IMethodBuilder
    {
        private readonly IMethodFactory _methodFactory;
        private readonly ICondition _trueCondition;

        public MethodBuilder(IConditionParser parser, IMethodFactory methodFactory)
        {
            // Parsed once at construction, so the parser is needed only here and a parse failure
            // surfaces when the builder is created.
            _trueCondition = parser.Parse("@true()");
            _methodFactory = methodFactory;
        }

        public IMethod Build(ICondition condition, IEnumerable<MethodEntry> entries)
        {
            if (condition == null)
                throw new ArgumentNullException(nameof(condition));
            if (entries == null)
                throw new ArgumentNullException(nameof(entries));

            // OrderBy is stable, so entries with equal Order keep their input order. The
            // constructor's ToArray calls the factory for every entry at build time, so an unknown
            // method or a bad argument throws from Build, not from Run.
            return new JoinedMethods(condition, entries.OrderBy(it => it.Order).Select(_methodFactory.Create));
        }

        public IMethod Build(IEnumerable<IMethod> entries)
        {
            return new JoinedMethods(_trueCondition, entries);
        }

        private class JoinedMethods : IMethod
        {
            private readonly ICondition _condition;
            private readonly IMethod[] _methods;

            public JoinedMethods(ICondition condition, IEnumerable<IMethod> methods)
            {
                _condition = condition;
                _methods = methods.ToArray();
            }

            public async Task<MethodResult> Run(IInstallablePackage installablePackage)
            {
                var conditionResult = await _condition.Eval(installablePackage).ConfigureAwait(false);

                if (conditionResult)
                {
                    if (installablePackage == null)
                        throw new ArgumentNullException(nameof(installablePackage));

                    // Results are chained in order; with no methods, or when the condition fails,
                    // the result is NoReboot.
                    var result = MethodResult.NoReboot;
                    foreach (var it in _methods)
                    {
                        var methodResult = await it.Run(installablePackage).ConfigureAwait(false);
                        result = result.Chain(methodResult);
                    }

                    return result;
                }

                return MethodResult.NoReboot;
            }
        }
    }
}
