/*
 * Builds a configured method instance from a string argument map by reflection. A subclass
 * supplies CreateNewObject. GetInstance reads the public properties of T that carry
 * MethodParameterAttribute, fills missing arguments from each attribute's DefaultValue, converts
 * each value to the property's type and sets it on the new object. Supported property types are
 * bool, int and string. Any other type, a missing argument without a default, or leftover
 * arguments raise an exception.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using Cyronor.Base.Abstractions;
using Cyronor.Base.Errors;
using Cyronor.Base.Tools;
using Microsoft.Extensions.Logging;

namespace Cyronor.Methods
{
    /// <summary>
    /// Marks a property of an instance type as a parameter. ExpandEnvironmentString is read only
    /// for string properties, and a null DefaultValue makes the parameter required.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class MethodParameterAttribute : Attribute
    {
        public bool ExpandEnvironmentString { get; set; } = false;
        public string DefaultValue { get; set; } = null;
    }

    public abstract class MethodClass<T> : IMethodClass where T : IMethod
    {
        protected readonly ILoggerFactory _loggerFactory;
        private readonly ILogger _log;

        protected MethodClass(ILoggerFactory loggerFactory)
        {
            _loggerFactory = loggerFactory;
            _log = loggerFactory.CreateLogger<MethodClass<T>>();
        }

        protected abstract IMethod CreateNewObject();

        public virtual void DoFinalize()
        {
        }

        public virtual void Init()
        {
        }

        public IMethod GetInstance(ImmutableDictionary<string, string> arguments)
        {
            // Properties are read from T, yet values are set on the object from CreateNewObject,
            // so that object must be a T or SetValue throws.
            var properties = GetMethodParameters(typeof(T).GetProperties());

            var instance = CreateNewObject();

            foreach (var propertyInfo in properties)
            {
                var propType = propertyInfo.PropertyType;

                if (!arguments.ContainsKey(propertyInfo.Name))
                {
                    if (!(propertyInfo.GetCustomAttribute(typeof(MethodParameterAttribute)) is MethodParameterAttribute att))
                    {
                        throw new Exception($"{propType.Name} has unsupported attributes on {propertyInfo.Name}");
                    }

                    if (att.DefaultValue != null)
                        arguments = arguments.SetItem(propertyInfo.Name, att.DefaultValue);
                    else
                        throw new Exception($"Error: Parameter {propertyInfo.Name} is missing");
                }

                if (propType == typeof(bool))
                {
                    var value = arguments[propertyInfo.Name].ToBool();
                    propertyInfo.SetValue(instance, value);
                }
                else if (propType == typeof(int))
                {
                    // int.Parse throws FormatException on text such as "abc" and OverflowException
                    // for values outside the Int32 range.
                    var value = int.Parse(arguments[propertyInfo.Name]);
                    propertyInfo.SetValue(instance, value);
                }
                else if (propType == typeof(string))
                {
                    if (!(propertyInfo.GetCustomAttribute(typeof(MethodParameterAttribute)) is MethodParameterAttribute att))
                    {
                        throw new Exception($"{propType.Name} has unsupported attributes on {propertyInfo.Name}");
                    }

                    // ExpandEnvironmentVariables replaces each %NAME% with its value and leaves
                    // unknown names untouched.
                    var value = att.ExpandEnvironmentString
                        ? Environment.ExpandEnvironmentVariables(arguments[propertyInfo.Name])
                        : arguments[propertyInfo.Name];
                    propertyInfo.SetValue(instance, value);
                }
                else
                {
                    throw new Exception($"{propType.Name} is not supported as parameter type");
                }
            }

            // Only the counts are compared. With properties File, Parameter and ignoreReturnCode
            // and arguments {File, Parameter}, the default fills ignoreReturnCode and 3 equals 3.
            // An extra key such as Timeout gives 4 keys against 3 properties and throws.
            var allKeys = new HashSet<string>(properties.Select(it => it.Name));
            var usedKeys = new HashSet<string>(arguments.Keys);
            if (allKeys.Count != usedKeys.Count)
            {
                throw ErrorCodes.InternalError("No all parameters are used", null);
            }

            return instance;
        }


        private static IEnumerable<PropertyInfo> GetMethodParameters(IEnumerable<PropertyInfo> pinfos)
        {
            return pinfos.Where(HasAttribute<MethodParameterAttribute>);
        }

        private static bool HasAttribute<S>(PropertyInfo pi) where S : class
        {
            return pi.GetCustomAttributes(true).FirstOrDefault(x => x is S) != null;
        }
    }
}
