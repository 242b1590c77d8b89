/*
 * User info result whose Value is emitted as a single item named by the field's name.
 */
using PriraTor.WebApps.Administration.Fields;

namespace WelroMex.Shared.Fields.Results
{
	public sealed class UserInfoFieldResult : BaseFieldResult<UserInfoField>
	{
		public UserInfoFieldResult(UserInfoField field) : base(field)
		{
		}

		public string? Value { get; internal set; }
	}
}
