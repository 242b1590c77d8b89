/*
 * Custom input field model that holds validation rules and messages, allowed values, display type,
 * default value settings, inline layout and selection values.
 */
using WelroMex.API.Pages.Shared.Fields.Configuration.Models.Custom;

namespace WelroMex.API.Administration.Shared.Fields.Models
{
    public class CustomField : Field
    {
		public const string TypeId = "custom";

		public override string Type { get; } = TypeId;
        
        /// <summary>
        /// Defaults to true, so a custom field whose input omits Mandatory is required.
        /// </summary>
        public bool Mandatory { get; set; } = true;

        public string ValidationMessage { get; set; }

        public string Regex { get; set; }

        public string RegexMessage { get; set; }

        public string Values { get; set; }

        public CustomDisplayType Display { get; set; }

        public string Default { get; set; }

        public bool OverwriteExistingWithDefault { get; set; }

        public bool DisplayInline { get; set; }

        public int InlineColumns { get; set; }

        public bool ReadOnly { get; set; }

        public bool Hidden { get; set; }

        public bool AutoComplete { get; set; }

        public SelectionValue[] SelectionValues { get; set; }
    }
}
