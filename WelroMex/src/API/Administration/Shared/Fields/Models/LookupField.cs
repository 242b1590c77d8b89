/*
 * Lookup field model whose options come from a Provider, ConnectionString and Query, with
 * validation, refresh, display and no-results settings. Every boolean here, Mandatory included,
 * defaults to false, and NoResultsValues is a single string.
 */
namespace WelroMex.API.Administration.Shared.Fields.Models
{
	public class LookupField : Field
	{
		public const string TypeId = "lookup";

		public override string Type { get; } = TypeId;

		public LookupDisplayType Display { get; set; }

		public bool Mandatory { get; set; }

		public string ValidationMessage { get; set; }

		public bool AutoRefresh { get; set; }

		public bool ExcludeExistingValueOnRefresh { get; set; }

		public bool DisplayInline { get; set; }

		public string Regex { get; set; }

		public string RegexMessage { get; set; }

		public string Provider { get; set; }

		public string ConnectionString { get; set; }

		public string Query { get; set; }

		public bool ReadOnly { get; set; }

		public bool AutoComplete { get; set; }

		public bool RequireResults { get; set; }

		public string NoResultsValues { get; set; }
	}
}
