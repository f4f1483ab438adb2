/*
 * Wraps a string that has been checked to be non-empty and free of Path.GetInvalidFileNameChars.
 * That set includes the directory separators, so only a bare name passes, not a path. The
 * constructor throws a plain Exception on a bad value.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Cyronor.Base.Tools
{
    public class FileName
    {
        private readonly string _value;
        
        public FileName(string fileName)
        {
            if (!IsValid(fileName))
            {
                throw new Exception($"'{fileName}' is not a valid name");
            }

            _value = fileName;
        }

        public static implicit operator string(FileName dn)
        {
            return dn._value;
        }

        public static explicit operator FileName(string s)
        {
            return new FileName(s);
        }

        private bool IsValid(string testName)
        {
            if (String.IsNullOrEmpty(testName))
                return false;

            // Escaped so characters from the invalid set are matched literally inside the
            // character class.
            Regex containsABadCharacter = new Regex("[" + Regex.Escape(new string(Path.GetInvalidFileNameChars())) + "]");
            if (containsABadCharacter.IsMatch(testName))
                return false;

            return true;
        }
    }
}
