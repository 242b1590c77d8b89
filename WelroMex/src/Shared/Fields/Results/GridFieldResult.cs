/*
 * Grid result holding one row object per submitted row, each mapped to a "row" object item.
 */
using PriraTor.WebApps.Administration.Fields;

namespace WelroMex.Shared.Fields.Results
{
	public sealed class GridFieldResult : BaseFieldResult<GridField>
	{
		public GridFieldResult(GridField field) : base(field)
		{
		}

		public GridFieldRow[]? Rows { get; internal set; }
	}
}
