/*
 * Upload result whose Files entries each become a "value" child in a collection item.
 */
using PriraTor.WebApps.Administration.Fields;

namespace WelroMex.Shared.Fields.Results
{
	public sealed class UploadFieldResult : BaseFieldResult<UploadField>
	{
		public UploadFieldResult(UploadField field) : base(field)
		{
		}

		public string[]? Files { get; internal set; }
	}
}
