namespace WelroMex.API.Administration.SMTP.Models
{
	/// <summary>
	/// The SMTP settings sent by the admin UI and mapped onto the stored SMTPSettings.
	/// </summary>
	public class ServerConfiguration
	{
		public bool Enabled { get; set; }

		public int Port { get; set; }

		/// <summary>
		/// Whether or not authentication is required for relay (not mail drop)
		/// </summary>
		public bool RequireAuthentication { get; set; }

		public string Username { get; set; }

		public string Password { get; set; }

		/// <summary>
		/// These are kept as strings, and nothing here checks their format.
		/// </summary>
		public string[] AllowedNetworks { get; set; }
	}
}
