using System.Collections.Generic;

namespace WelroMex.API.Pages.Shared.Fields.Models
{
	/// <summary>
	/// The rows a lookup query returned: the column names, and per row the cell values in column
	/// order.
	/// </summary>
	public class LookupResults
	{
		public List<string> Columns { get; } = new List<string>();

		public List<RowValues> Rows { get; } = new List<RowValues>();
	}
}
