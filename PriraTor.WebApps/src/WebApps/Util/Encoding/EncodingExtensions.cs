using System;
using System.Text.RegularExpressions;

namespace PriraTor.WebApps.Util.Encoding
{
    public static class EncodingExtensions
    {
        private static readonly Regex Base64Pattern = new Regex(@"^[A-Za-z0-9+/]*={0,2}$", RegexOptions.Compiled);

        /// <summary>
        /// True for text that is plain Base64 (a multiple of four characters from the Base64
        /// alphabet). Null is not Base64; the empty string is.
        /// </summary>
        public static bool IsBase64(this string input) =>
            input != null && input.Length % 4 == 0 && Base64Pattern.IsMatch(input);

        /// <summary>
        /// Plain Base64 of the text's UTF-8 bytes. Null gives null.
        /// </summary>
        public static string ToHTMLBase64(this string input) =>
            input == null ? null : Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(input));
    }
}
