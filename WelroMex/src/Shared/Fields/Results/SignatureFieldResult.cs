/*
 * Holds a signature's stored path, which the converter writes as a "path" attribute.
 */
using PriraTor.WebApps.Administration.Fields;

namespace WelroMex.Shared.Fields.Results
{
	public sealed class SignatureFieldResult : BaseFieldResult<SignatureField>
	{
		public SignatureFieldResult(SignatureField field) : base(field)
		{}
		public string? Path { get; internal set; }
	}
}
