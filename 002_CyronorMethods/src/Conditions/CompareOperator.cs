/*
 * Parses a two-letter comparison name into an operator and then tests values against it, either as
 * strings or as 64-bit integers. Each test reads as "data OP compareValue": with gt, compareValue
 * "5" and data 7 give true because 5 < 7.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Cyronor.Base.Errors;


namespace Cyronor.Methods.Conditions
{
    public class CompareOperator
    {
        public enum Value
        {
            OpEqual, OpNotEqual, OpGreaterEqual, OpGreater, OpLessEqual, OpLess
        }

        public Value Operator { get; }

        /// <summary>
        /// Matching ignores case, so "GE" and "ge" both give OpGreaterEqual; any other name throws
        /// the InternalError from ErrorCodes.
        /// </summary>
        public CompareOperator(string operatorName)
        {
            Operator = operatorName.ToLowerInvariant() switch
            {
                "eq" => Value.OpEqual,
                "ne" => Value.OpNotEqual,
                "ge" => Value.OpGreaterEqual,
                "gt" => Value.OpGreater,
                "lt" => Value.OpLess,
                "le" => Value.OpLessEqual,
                _ => throw ErrorCodes.InternalError($"Illegal compare operator {operatorName}")
            };
        }

        [SuppressMessage("Critical Bug", "S3877:Exceptions should not be thrown from unexpected methods")]
        public bool CompareStrings(string compareValue, string data)
        {
            // The ordering comes from string.CompareTo, which is culture-sensitive; a negative res
            // means compareValue sorts before data, so OpGreater asks whether data sorts after
            // compareValue.
            var res = compareValue.CompareTo(data);
            return Operator switch
            {
                Value.OpEqual => res == 0,
                Value.OpGreater => res < 0,
                Value.OpGreaterEqual => res <= 0,
                Value.OpLess => res > 0,
                Value.OpLessEqual => res >= 0,
                Value.OpNotEqual => res != 0,
                _ => throw ErrorCodes.InternalError($"Unknown element of type CompareOperator: {Operator}")
            };
        }

        [SuppressMessage("Critical Bug", "S3877:Exceptions should not be thrown from unexpected methods")]
        public bool CompareInt(string compareValue, long v)
        {
            // compareValue must parse as a long, for example "-12"; text such as "1.5" or "abc"
            // throws instead of returning false.
            if (!long.TryParse(compareValue, out long compareInt))
                throw ErrorCodes.InternalError($"Can't compare \"{compareValue}\" with {v}");

            return Operator switch
            {
                Value.OpEqual => compareInt == v,
                Value.OpGreater => compareInt < v,
                Value.OpGreaterEqual => compareInt <= v,
                Value.OpLess => compareInt > v,
                Value.OpLessEqual => compareInt >= v,
                Value.OpNotEqual => compareInt != v,
                _ => throw ErrorCodes.InternalError($"Unknown element of type CompareOperator: {Operator}")
            };
        }
    }
}
