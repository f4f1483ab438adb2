/*
 * Turns a condition name and its text arguments into an ICondition by finding a registered simple
 * condition through its type name and calling its Evaluate method by reflection. Arguments bind to
 * Evaluate's parameters by name, ignoring case, and are converted to bool, int or string, with
 * declared defaults filling gaps. Evaluate may return bool, Task<bool>, or a function of the
 * environment returning either, and each form is wrapped as a Task<bool>. Binding and invocation
 * happen on every evaluation of the returned condition, so argument errors appear at evaluation
 * time.
 */
using Cyronor.Base.Abstractions;
using Cyronor.Base.Errors;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Cyronor.Base.Tools;

namespace Cyronor.Methods.Conditions
{
    public class SimpleConditionBuilder : ISimpleConditionBuilder
    {
        private readonly ILogger _log;
        private readonly ImmutableDictionary<string, ISimpleCondition> _evaluators;

        public SimpleConditionBuilder(
            ILogger<SimpleConditionBuilder> logger,
            IEnumerable<ISimpleCondition> evaluators)
        {
            _log = logger;
            // Keys are lowercased type names, so the name "File_Exists" reaches
            // File_ExistsCondition. Two evaluators of the same type would make
            // ToImmutableDictionary throw on the duplicate key.
            _evaluators = evaluators.ToImmutableDictionary(
                e => e.GetType().Name.ToLowerInvariant(),
                e => e);
        }

        public ICondition BuildSimpleCondition(
            string name,
            IReadOnlyDictionary<string, string> arguments)
        {
            // An unknown name fails here when the condition is built, unlike argument errors,
            // which fail when it is evaluated.
            var evaluatorName = name.ToLowerInvariant() + "condition";
            if (!_evaluators.TryGetValue(evaluatorName, out var evaluator))
            {
                throw ErrorCodes.InternalError("Unknown condition: " + name);
            }

            return ProcessCondition(name, arguments, evaluator);
        }


        private ICondition ProcessCondition(
            string name,
            IReadOnlyDictionary<string, string> arguments,
            ISimpleCondition evaluator)
        {
            return new SimpleCondition(package =>
            {
                var type = evaluator.GetType();

                var lowerArguments = arguments.ToImmutableDictionary(it => it.Key.ToLowerInvariant(), it => it.Value);

                // Looking up by name alone throws AmbiguousMatchException if the evaluator has
                // more than one public Evaluate overload.
                var evaluateMethod = type.GetMethod("Evaluate");
                if (evaluateMethod is null)
                {
                    throw ErrorCodes.InternalError("Invalid condition implementation: " + name);
                }

                // Pairs each parameter with its matching argument key, or with null when no
                // argument supplies it.
                var parameters = evaluateMethod.GetParameters()
                    .Select(it => (it,
                        lowerArguments.Select(x => x.Key).FirstOrDefault(y =>
                            string.Equals(y, it.Name, StringComparison.InvariantCultureIgnoreCase))))
                    .ToList();

                CheckParametersAvailable(parameters);

                var args = parameters.Select(it => PopulateArgument(lowerArguments, it.Item1)).ToArray();

                var returnType = evaluateMethod.ReturnType;

                // Exceptions thrown inside Evaluate arrive wrapped in TargetInvocationException.
                var result = evaluateMethod.Invoke(evaluator, args);

                if (returnType == typeof(bool))
                {
                    return Task.FromResult((bool) result);
                }

                if (returnType == typeof(Task<bool>))
                {
                    // Asynchronous results are returned without being awaited, so the caller
                    // observes their completion and any fault.
                    return (Task<bool>) result;
                }

                if (returnType == typeof(Func<IConditionEnvironment, bool>))
                {
                    return Task.FromResult(((Func<IConditionEnvironment, bool>) result)(package));
                }

                if (returnType == typeof(Func<IConditionEnvironment, Task<bool>>))
                {
                    return ((Func<IConditionEnvironment, Task<bool>>) result)(package);
                }

                throw new Exception("Unsupported type in condition " + name);
            });
        }

        /// <summary>
        /// A supplied argument is converted by parameter type. An absent one takes the parameter's
        /// declared default, which CheckParametersAvailable has already ensured exists.
        /// </summary>
        private object? PopulateArgument(IReadOnlyDictionary<string, string> arguments, ParameterInfo parameter)
        {
            if (arguments.TryGetValue(parameter.Name.ToLowerInvariant(), out var value))
            {
                return GetNonDefaultValue(parameter, value);
            }

            _log.LogDebug($"Replacing value of parameter {parameter.Name} with default value {parameter.DefaultValue}");
            return parameter.DefaultValue;
        }

        private object GetNonDefaultValue(ParameterInfo parameter, string value)
        {
            // For example, "5" becomes 5 for an int parameter. int.Parse throws on non-numeric
            // text, and any other parameter type is rejected.
            return parameter.ParameterType switch
            {
                _ when parameter.ParameterType == typeof(bool) => value.ToBool(),
                _ when parameter.ParameterType == typeof(int) => int.Parse(value),
                _ when parameter.ParameterType == typeof(string) => value,
                _ => throw ErrorCodes.InternalError("Unsupported type in condition")
            };
        }

        /// <summary>
        /// Collects every parameter that has neither a supplied argument nor a default, then fails
        /// once with all their names instead of stopping at the first gap.
        /// </summary>
        private static void CheckParametersAvailable(List<(ParameterInfo, string?)> parameters)
        {
            var missingParameters = parameters
                .Where(it => it.Item2 is null && !it.Item1.HasDefaultValue)
                .ToList();

            if (missingParameters.Count > 0)
            {
                var missingParams = missingParameters.Select(it => it.Item1.Name).JoinLines();
                throw ErrorCodes.InternalError("Missing arguments " + missingParams);
            }
        }
    }
}
