/*
 * Adds no FluentValidation rules for GetPages, so every request passes; the constructor only
 * writes a debug log entry naming the request type.
 */
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Authorization;
using FluentValidation;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using Serilog;

namespace WelroMex.API.Pages.Requests.Validators
{
	public class GetPagesValidator : AbstractValidator<GetPages>
	{
		public GetPagesValidator(ILogger logger)
		{
			logger.Debug("No validator for {0}", typeof(GetPages));
		}
	}
}
