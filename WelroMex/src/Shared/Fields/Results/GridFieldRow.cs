/*
 * One grid row as an array of per-column results, matched to columns by Id.
 */
namespace WelroMex.Shared.Fields.Results
{
	public class GridFieldRow
	{
		public IFieldResult[]? Columns { get; internal set; }
	}
}
