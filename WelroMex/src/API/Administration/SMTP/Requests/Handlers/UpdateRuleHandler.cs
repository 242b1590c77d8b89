/*
 * Replaces one stored SMTP rule in place: the cached rule whose Guid id equals the route id is
 * removed, the mapped payload is inserted at its position, and settings are saved.
 */
using System;
using System.Linq;
using MediatR;
using AutoMapper;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using PriraTor.WebApps.Administration.Infrastructure.Models.SMTP;
using WelroMex.API.Administration.SMTP.Models;

namespace WelroMex.API.Administration.SMTP.Requests.Handlers
{
	public class UpdateRuleHandler : IRequestHandler<UpdateRuleRequest>
	{
		private static readonly IMapper Mapper = createMapper();

		private readonly WelroMex.Administration.SettingsManager _settingsManager;

		private static IMapper createMapper()
		{
			var cfg = new MapperConfiguration(expression =>
				{
					expression.AddProfile<SmtpRulesProfile>();
				});

			return cfg.CreateMapper();
		}

		public UpdateRuleHandler(WelroMex.Administration.SettingsManager settingsManager)
		{
			_settingsManager = settingsManager;
		}

		public async Task<Unit> Handle(UpdateRuleRequest request, CancellationToken cancellationToken)
		{
			Rule payload = request.Payload;
			// The route id overrides any id in the body, so the replacement keeps the old rule's
			// id.
			payload.Id = request.RuleId;

			var rules = _settingsManager.Cached.SMTPRules;
			// Ids are compared as Guids, so letter case in the route id does not matter; a
			// malformed id throws once a rule is compared.
			var rule = rules.FirstOrDefault(r => r.Id == new Guid(request.RuleId));

			if (rule == null)
			{
				throw new HttpResponseException(HttpStatusCode.NotFound)
					{
						Response = {ReasonPhrase = "Existing rule not found"}
					};
			}

			// The position is taken before removal; for example, the rule at index 2 of 5 is
			// removed, leaving 4, and the replacement goes back to index 2.
			var index = rules.IndexOf(rule);

			rules.Remove(rule);

			rules.Insert(index, Mapper.Map<Rule, SmtpRule>(payload, new SmtpRule()));

			await _settingsManager.Save();

			return Unit.Value;
		}
	}
}
