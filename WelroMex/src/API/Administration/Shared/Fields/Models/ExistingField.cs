/*
 * Existing-field model with read-only and regex settings; unlike CustomField, Mandatory defaults
 * to false.
 */
namespace WelroMex.API.Administration.Shared.Fields.Models
{
	public class ExistingField : Field
	{
		public const string TypeId = "existing";

		public override string Type { get; } = TypeId;

		public bool ReadOnly { get; set; }

		public string Regex { get; set; }

		public string RegexMessage { get; set; }

		public bool Mandatory { get; set; }
	}
}
