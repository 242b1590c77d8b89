/*
 * One row's string values, held in a list created empty on construction.
 */
using System.Collections.Generic;

namespace WelroMex.API.Pages.Shared.Fields.Models
{
	public class RowValues
	{
		public List<string> values { get; private set; }

		public RowValues()
		{
			values = new List<string>();
		}
	}
}
