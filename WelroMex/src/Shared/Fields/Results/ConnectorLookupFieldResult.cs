/*
 * Holds a connector lookup's value and display text; the converter writes Display into a "display"
 * attribute beside the value.
 */
using PriraTor.WebApps.Administration.Fields.Integration;

namespace WelroMex.Shared.Fields.Results
{
	public sealed class ConnectorLookupFieldResult : BaseFieldResult<ConnectorLookupField>
	{
		public ConnectorLookupFieldResult(ConnectorLookupField field) : base(field)
		{
		}

		public string? Value { get; internal set; }
		public string? Display { get; internal set; }
	}
}
