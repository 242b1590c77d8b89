/*
 * Pairs a principal entry with a Grant flag.
 */
using WelroMex.API.Administration.Permissions.Models;

namespace WelroMex.API.Administration.Shared.Permissions.Models
{
	public class Permission
	{
		public AuthorizationEntryModel Principal { get; set; }

		public bool Grant { get; set; }
	}
}
