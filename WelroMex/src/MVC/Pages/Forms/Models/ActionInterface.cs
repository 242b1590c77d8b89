/*
 * Holds the fields, title and help text of a submit action's interface.
 */
using System.Collections.Generic;
using WelroMex.MVC.Forms.Fields.Vue;

namespace WelroMex.MVC.Pages.Forms.Models
{
	public class ActionInterface
	{
		public IEnumerable<VueFieldModel>? Fields { get; set; }

		public string? Title { get; set; }

		public string? Help { get; set; }

	}
}
