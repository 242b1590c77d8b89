/*
 * Rule action tagged relay that holds the SMTP host and port, a username and password, and flags
 * for requiring authentication and SSL.
 */
using WelroMex.Util.Serialization.Json;

namespace WelroMex.API.Administration.SMTP.Models.Actions
{
	[Discriminator(TypeId)]
	public class RelayAction : Action
	{
		public const string TypeId = "relay";

		public override string Type => TypeId;

		public string Host { get; set; }

		public int Port { get; set; }

		public string Username { get; set; }

		public string Password { get; set; }

		public bool RequiresAuthentication { get; set; }

		public bool RequiresSsl { get; set; }
	}
}
