/*
 * Maps method names to registered method classes and asks the matching class for a configured
 * instance. Names match case-insensitively: the map key is the class's runtime type name in
 * lowercase, so an entry named "XmlWrite" finds XMLWrite.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Errors;
using Microsoft.Extensions.Logging;

namespace Cyronor.Methods
{
    public class MethodFactory : IMethodFactory
    {
        private readonly ILogger _logger;
        private readonly ImmutableDictionary<string, IMethodClass> _classMap;

        public MethodFactory(ILoggerFactory loggerFactory, IEnumerable<IMethodClass> classes)
        {
            _logger = loggerFactory.CreateLogger<MethodFactory>();
            _classMap = ImmutableDictionary<string, IMethodClass>.Empty;

            foreach (var methodClass in classes)
            {
                var className = methodClass.GetType().Name;
                _logger.LogInformation("Adding method {method}", className);
                // Add throws ArgumentException when two different classes share the same
                // lowercased type name.
                _classMap = _classMap.Add(className.ToLowerInvariant(), methodClass);
            }
        }

        public IMethod Create(MethodEntry entry)
        {
            if (_classMap.TryGetValue(entry.Name.ToLowerInvariant(), out var value))
            {
                // ToImmutableDictionary without arguments uses the default comparer, so argument
                // keys must match parameter property names case-sensitively.
                return value.GetInstance(entry.Arguments.ToImmutableDictionary());
            }

            throw ErrorCodes.UnknownMethod(entry.Name, null);
        }
    }
}
