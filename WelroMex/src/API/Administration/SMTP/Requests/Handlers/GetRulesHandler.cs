/*
 * Handles rule listing by mapping the cached SMTP rule list to API Rule models, using AutoMapper
 * configured from SmtpRulesProfile.
 */
using AutoMapper;
using MediatR;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.API.Administration.SMTP.Models;

namespace WelroMex.API.Administration.SMTP.Requests.Handlers
{
	public class GetRulesHandler : IRequestHandler<GetRulesRequest, Rule[]>
	{
		/// <summary>
		/// Built once per process and shared by every handler instance, so the profile is
		/// configured a single time.
		/// </summary>
		private static readonly IMapper Mapper = createMapper();

		private readonly WelroMex.Administration.SettingsManager _settingsManager;

		private static IMapper createMapper()
		{
			var cfg = new MapperConfiguration(expression => { expression.AddProfile<SmtpRulesProfile>(); });

			return cfg.CreateMapper();
		}

		public GetRulesHandler(WelroMex.Administration.SettingsManager settingsManager)
		{
			_settingsManager = settingsManager;
		}

		public async Task<Rule[]> Handle(GetRulesRequest request, CancellationToken cancellationToken)
		{
			// Reads the in-memory cached settings, not storage; an empty rule list maps to an
			// empty array.
			return Mapper.Map<Rule[]>(_settingsManager.Cached.SMTPRules);
		}
	}
}
