/*
 * Reads a registry value in a chosen view and compares it with an expected value using a named
 * operator. Integer values get numeric comparison and strings get string comparison.
 */
using Cyronor.Base.Abstractions;
using Cyronor.Base.Tools;

namespace Cyronor.Methods.Conditions.Conditions.Simple
{
    public class Registry_Value_CompareCondition : ISimpleCondition
    {
        private readonly ISystemAccess _systemAccess;

        public Registry_Value_CompareCondition(ISystemAccess systemAccess)
        {
            _systemAccess = systemAccess;
        }

        public bool Evaluate(
            string key,
            string valueName,
            string value,
            string compareOperator,
            string registryView,
            string resultIfNotExists = "false")
        {
            var resultIfNotExistsBool = resultIfNotExists.ToBool();

            var compareOperatorObj = new CompareOperator(compareOperator);

            // The view name "default", in any case, is mapped to "osdefault" before the read.
            if (string.Compare(registryView, "default", ignoreCase: true) == 0)
            {
                registryView = "osdefault";
            }

            var result = _systemAccess.GetValue(
                key,
                valueName,
                registryView);

            // A missing value, or one of any other type, yields resultIfNotExists, which is parsed
            // from text and is "false" unless given.
            return result switch
            {
                long longValue => compareOperatorObj.CompareInt(value, longValue),
                int intValue => compareOperatorObj.CompareInt(value, intValue),
                string stringValue => compareOperatorObj.CompareStrings(value, stringValue),
                _ => resultIfNotExistsBool
            };
        }
    }
}
