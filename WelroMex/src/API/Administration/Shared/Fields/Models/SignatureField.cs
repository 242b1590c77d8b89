/*
 * Signature field with a Mandatory flag, false by default, and help text.
 */
namespace WelroMex.API.Administration.Shared.Fields.Models
{
	public class SignatureField : Field
	{
		public const string TypeId = "signature";

		public override string Type { get; } = TypeId;

		public bool Mandatory { get; set; }

		public string HelpText { get; set; }
	}
}
