using MediatR;
using WelroMex.API.Administration.SMTP.Models;

namespace WelroMex.API.Administration.SMTP.Requests
{
	/// <summary>
	/// Lists the SMTP server's mail rules in the order they run.
	/// </summary>
	public class GetRulesRequest : IRequest<Rule[]>
	{
	}
}
