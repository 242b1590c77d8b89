/*
 * String helpers for path checks. WithEnding appends only the missing tail of a suffix, using
 * Right to take the last characters, and IsSubPathOf uses WithEnding to compare normalised
 * directory paths.
 */
using System;
using System.IO;

namespace WelroMex.Types.Helpers
{
    public  static class StringExtensions
    {
        // looks for null or whitespace
        public static bool IsNullOrWhitespace(this String input)
        {
            return String.IsNullOrWhiteSpace(input);
        }
        public static bool IsSubPathOf(this string path, string baseDirPath)
        {
            // Both paths get forward slashes turned into backslashes and a trailing backslash
            // before they are resolved, so a base of C:\foo does not match C:\foobar, because
            // C:\foo\ is not a prefix of C:\foobar\. The prefix test ignores case.
            var absolutePath = Path.GetFullPath(path.Replace('/', '\\').WithEnding("\\"));
            var absoluteDirPath = Path.GetFullPath(baseDirPath.Replace('/', '\\').WithEnding("\\"));

            return absolutePath.StartsWith(absoluteDirPath, StringComparison.OrdinalIgnoreCase);
        }
        public static string WithEnding(this string str, string ending)
        {
            if (str == null)
                return ending;
            var result = str;

            // Right() is 1-indexed, so include these cases
            // * Append no characters
            // * Append up to N characters, where N is ending length
            for (var i = 0; i <= ending.Length; i++)
            {
                var tmp = result + ending.Right(i);
                if (tmp.EndsWith(ending))
                    return tmp;
            }
            return result;
        }
        public static string Right(this string value, int length)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            if (length < 0)
            {
                throw new ArgumentOutOfRangeException("length", length, "Length is less than zero");
            }
            // A length at or past the string length returns the whole string.
            return (length < value.Length) ? value.Substring(value.Length - length) : value;
        }
    } //end static class

} //end namespace
