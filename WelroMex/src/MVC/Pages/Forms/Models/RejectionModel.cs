/*
 * Records optional rejection comments and the time of the rejection.
 */
using System;

namespace WelroMex.MVC.Pages.Forms.Models
{
	public class RejectionModel
	{
		public string? Comments { get; set; }

		public DateTimeOffset Timestamp { get; set; }
	}
}
