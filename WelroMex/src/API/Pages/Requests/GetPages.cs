/*
 * Carries the requesting principal as a MediatR request answered with an array of page summaries.
 */
using WelroMex.API.Pages.Models;
using MediatR;
using System.Security.Principal;

namespace WelroMex.API.Pages.Requests
{
	public class GetPages : IRequest<PageSummary[]>
	{
		public GetPages(IPrincipal user)
		{
			User = user;
		}

		public IPrincipal User { get; }
	}
}
