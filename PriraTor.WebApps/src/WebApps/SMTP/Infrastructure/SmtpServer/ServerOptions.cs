namespace PriraTor.WebApps.SMTP.Infrastructure.SmtpServer
{
    /// <summary>
    /// How the SMTP server listens. The site hands these in from its SMTP settings.
    /// </summary>
    public class ServerOptions
    {
        public bool Enabled { get; set; }

        /// <summary>
        /// The address to listen on; 127.0.0.1 when empty.
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// The port to listen on; 0 takes a free port (see <see cref="Server.Endpoint"/>).
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Clients must authenticate (AUTH PLAIN or LOGIN) with Username and Password before
        /// sending mail.
        /// </summary>
        public bool RequireAuthentication { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Client networks allowed to connect ("192.168.1.0/24", "10.0.0.5", "::1"); any client
        /// when empty.
        /// </summary>
        public string[] AllowedNetworks { get; set; }
    }

    public interface IServerOptionsProvider
    {
        /// <summary>
        /// The options as they stand now; read on every start.
        /// </summary>
        ServerOptions GetOptions();
    }
}
