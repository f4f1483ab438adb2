/*
 * Wraps a string that has been checked to be non-empty and free of the platform's invalid path
 * characters. It converts implicitly back to string and explicitly from one, and the constructor
 * throws a plain Exception on a bad value.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Cyronor.Base.Tools
{
    public class DirectoryName
    {
        private readonly string _value;

        public DirectoryName(string directoryName)
        {
            if (!IsValid(directoryName))
            {
                throw new Exception($"'{directoryName}' is not a valid name");
            }

            _value = directoryName;
        }

        public static implicit operator string(DirectoryName dn)
        {
            return dn._value;
        }

        public static explicit operator DirectoryName(string s)
        {
            return new DirectoryName(s);
        }

        private bool IsValid(string testName)
        {
            if (String.IsNullOrEmpty(testName))
                return false;

            // Builds a regex character class from Path.GetInvalidPathChars, escaped so
            // metacharacters are taken literally. Directory separators are not in that set, so
            // multi-level paths pass.
            Regex containsABadCharacter = new Regex("[" + Regex.Escape(new string( Path.GetInvalidPathChars())) + "]");
            if (containsABadCharacter.IsMatch(testName))
                return false;

            return true;
        }
    }
}
