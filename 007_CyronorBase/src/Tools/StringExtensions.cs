/*
 * Parses boolean settings, joins lines, wraps a name in DirectoryName and appends a trailing
 * slash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Cyronor.Base.Errors;

namespace Cyronor.Base.Tools
{
    public static class StringExtensions
    {
        public static bool ToBool(this string stringValue)
        {
            if (String.IsNullOrEmpty(value: stringValue)) {
                return false;
            }

            // The comparison ignores case: "TRUE" and "1" give true, "False" and "0" give false,
            // and "yes" throws IllegalBoolLiteral.
            switch (stringValue.ToLowerInvariant())
            {
                case "true": return true;
                case "1": return true;
                case "false": return false;
                case "0": return false;
                default:
                    throw ErrorCodes.IllegalBoolLiteral(value: stringValue);
            }
        }

        public static string JoinLines(this IEnumerable<string> items, char separator = '\n')
        {
            // The separator is appended after every item and the final one is trimmed: ["a","b"]
            // gives "a\nb", ["a",""] gives "a\n", and an empty sequence stays "".
            var res = items.Aggregate("", (acc, s) => $"{acc}{s}{separator}");

            if (res.Length == 0) {
                return res;
            }

            return res.Substring(startIndex: 0, length: res.Length - 1);
        }

        public static DirectoryName ToDirectoryName(this string name) {
            return new DirectoryName(directoryName: name);
        }

        public static string EnsureTrailingSlash(this string value)
        {
            // Only a forward slash is checked, so "C:\dir\" becomes "C:\dir\/".
            if (!value.EndsWith(value: "/")) {
                return $"{value}/";
            }

            return value;
        }
    }
}
