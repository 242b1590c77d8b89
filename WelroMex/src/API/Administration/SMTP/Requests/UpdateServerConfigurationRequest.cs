using MediatR;
using WelroMex.API.Administration.SMTP.Models;

namespace WelroMex.API.Administration.SMTP.Requests
{
	/// <summary>
	/// Saves new SMTP server settings and starts, restarts or stops the server to match them.
	/// </summary>
	public class UpdateServerConfigurationRequest : IRequest
	{
		public UpdateServerConfigurationRequest(ServerConfiguration payload)
		{
			Payload = payload;
		}

		public ServerConfiguration Payload { get; }
	}
}
