namespace PriraTor.WebApps.Util
{
    public static class StringExtensions
    {
        public static bool IsNullOrWhitespace(this string input) => string.IsNullOrWhiteSpace(input);

        /// <summary>
        /// Null for a null, empty or blank string; otherwise the string unchanged.
        /// </summary>
        public static string WhitespaceToNull(this string input) => string.IsNullOrWhiteSpace(input) ? null : input;
    }
}
