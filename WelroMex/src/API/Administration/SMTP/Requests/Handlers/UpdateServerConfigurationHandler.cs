/*
 * Applies new SMTP server settings: the payload is mapped onto the cached settings object, the
 * settings are saved, and then the server is started, restarted or stopped to match Enabled. The
 * server is touched only after Save completes, so a failed save leaves it as it was.
 */
using AutoMapper;
using MediatR;
using PriraTor.WebApps.SMTP.Infrastructure.SmtpServer;
using WelroMex.API.Administration.SMTP.Models;
using Serilog;
using System.Threading;
using System.Threading.Tasks;

namespace WelroMex.API.Administration.SMTP.Requests.Handlers
{
	public class UpdateServerConfigurationHandler : IRequestHandler<UpdateServerConfigurationRequest>
	{
		private readonly ILogger _logger = Log.ForContext<UpdateServerConfigurationHandler>();

		private static readonly IMapper Mapper = createMapper();

		private readonly WelroMex.Administration.SettingsManager _settingsManager;
		private readonly Server _server;

		private static IMapper createMapper()
		{
			var cfg = new MapperConfiguration(expression =>
			{
				// Maps members by matching names, so ServerConfiguration properties overwrite the
				// same-named settings properties.
				expression.CreateMap<ServerConfiguration, PriraTor.WebApps.Administration.Infrastructure.Models.SMTP.SMTPSettings>();
			});

			return cfg.CreateMapper();
		}

		public UpdateServerConfigurationHandler(WelroMex.Administration.SettingsManager settingsManager, Server server)
		{
			_settingsManager = settingsManager;
			_server = server;
		}

		public async Task<Unit> Handle(UpdateServerConfigurationRequest request, CancellationToken cancellationToken)
		{
			var settings = request.Payload;
			var smtpSettings = _settingsManager.Cached.SMTPSettings;

			// Maps into the existing cached instance, so later readers of Cached see the new
			// values without a reload.
			Mapper.Map(settings, smtpSettings);

			await _settingsManager.Save();

			await toggleServer(smtpSettings, cancellationToken);

			return Unit.Value;
		}

		/// <summary>
		/// Enabled and running restarts; enabled and stopped starts; disabled and running stops;
		/// disabled and stopped does nothing.
		/// </summary>
		private async Task toggleServer(PriraTor.WebApps.Administration.Infrastructure.Models.SMTP.SMTPSettings settings, CancellationToken cancellationToken)
		{
			if (settings.Enabled)
			{
				if (_server.IsRunning)
				{
					_logger.Debug("Settings updated. Restarting server...");

					await _server.Restart(cancellationToken);
				}
				else
				{
					_logger.Debug("Settings updated. Starting server...");

					await _server.Start(cancellationToken);
				}
			}
			else if (_server.IsRunning)
			{
				_logger.Debug("Settings updated. Stopping server...");

				await _server.Stop(cancellationToken);
			}
		}
	}
}
