using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PriraTor.WebApps.Util.Filter.Runtime;

namespace WelroMex.Fields
{
    /// <summary>
    /// Placeholders of field settings and queries: the names of the form fields a text refers to
    /// through {{fields["name"]...}}.
    /// </summary>
    public static class PlaceholderExtensions
    {
        private static readonly Regex FieldPlaceholder = new Regex("{{fields\\[\"([^\\]]+)\"\\][^}]*}}", RegexOptions.Compiled);

        /// <summary>
        /// The field names in order of appearance, duplicates included. Null holds none.
        /// </summary>
        public static IEnumerable<string> GetPlaceholdersInString(this string text) =>
            text == null
                ? Enumerable.Empty<string>()
                : FieldPlaceholder.Matches(text).Cast<Match>().Select(match => match.Groups[1].Value).ToList();

        /// <summary>
        /// True when the text holds at least one placeholder.
        /// </summary>
        public static bool ContainsFilters(this string text) => FilterHelper.ContainsFilters(text);
    }
}
