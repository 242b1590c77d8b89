/*
 * The RIA module narrows a payload to the RIA payload type and switches on its action. Submit then
 * switches again on the page's submit configuration type. Route, Reject and Defer throw
 * NotSupportedException, and an unlisted action throws ArgumentOutOfRangeException.
 */
using System;
using System.Security.Principal;
using WelroMex.Integrations;
using WelroMex.Interfaces.Services;
using WelroMex.Models.Settings.AppPages;

namespace WelroMex.Controllers
{
	public partial class RIAPageProcessorModule : PageProcessorModule
	{
		private readonly IIntegrationService _integrationService;
		private readonly IntegrationPlaceholderInjector _injector;

		/// <summary>
		/// RIAPageProcessorPayload.Type returns this same field, so payloads and the module report
		/// one type string.
		/// </summary>
		protected internal static string _Type = "RIA";

		public RIAPageProcessorModule(IIntegrationService integrationService, IntegrationPlaceholderInjector injector)
		{
			_integrationService = integrationService;
			_injector = injector;
		}

		public override string Type => _Type;

		public override IProcessResult Process(IPageProcessorPayload rawPayload)
		{
			var payload = CastPayload<RIAPageProcessorPayload>(rawPayload);
			switch (payload.Action)
			{
				case RIAProcessAction.Submit:
					// The as-cast gives null when a Submit payload is not
					// RIAPageSubmitProcessorPayload.
					return ProcessSubmitAction(payload as RIAPageSubmitProcessorPayload);
				case RIAProcessAction.Route:
				case RIAProcessAction.Reject:
				case RIAProcessAction.Defer:
					throw new NotSupportedException();
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		private IProcessResult ProcessSubmitAction(RIAPageSubmitProcessorPayload payload)
		{
			// The match is exact and case-sensitive, so "Upload" falls to the default branch and
			// throws.
			switch (payload.Page.SubmitConfiguration.Type)
			{
				case "upload":
					return ProcessSubmitUpload(payload);
				case "directory":
					return ProcessSubmitDirectory(payload);
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		private IProcessResult ProcessSubmitUpload(RIAPageSubmitProcessorPayload payload)
		{
			IPrincipal user = payload.Context.User;
			var metadata = payload.ActionItem.Metadata;
			string filename = payload.ActionItem.Filename;
			return new RedirectProcessResult();
		}
		
	}

	/// <summary>
	/// Result with no members, returned by the upload submit path.
	/// </summary>
	class RedirectProcessResult : IProcessResult
	{
		
	}
}
