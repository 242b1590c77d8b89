using MediatR;
using WelroMex.API.Administration.SMTP.Models;

namespace WelroMex.API.Administration.SMTP.Requests
{
	/// <summary>
	/// Replaces the stored rule with the id <see cref="RuleId"/> by the payload.
	/// </summary>
	public class UpdateRuleRequest : IRequest
	{
		public UpdateRuleRequest(string ruleId, Rule payload)
		{
			RuleId = ruleId;
			Payload = payload;
		}

		public string RuleId { get; }

		public Rule Payload { get; }
	}
}
