/*
 * Answers whether the current user may submit the requested page through its upload integration.
 * The constructor registers six steps in order, and each later step reads fields that an earlier
 * one fills in. So the upload configuration must be found before the integration is loaded, and
 * the integration instance must exist before the session is searched by its Id. Each step returns
 * a response for the cases it settles, and null or Continue() otherwise. Any session credentials
 * and client authorisation are passed with the filter context to the integration service, whose
 * status code picks a 200, 401 or 500 reply.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.IntegrationServices.Client;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Pages;
using PriraTor.WebApps.Administration.Integrations;
using PriraTor.WebApps.Authentication;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Integrations.EIS;
using PriraTor.WebApps.Licensing.Infrastructure;
using PriraTor.WebApps.Util.Filter;
using WelroMex.Integrations;
using WelroMex.Pages;
using WelroMex.Session;
using WelroMex.WebAPI.Models.Page.Response;
using WelroMex.WebAPI.Models.Page.Error;
using System.Collections.Generic;
using System.Linq;

namespace WelroMex.WebAPI.Actions.Page
{
    public class AuthorisedToSubmitAction : PageAction
    {
        private readonly IIntegrationService _integrationService;
        /// <summary>
        /// Keys Username and Password override the integration's connection settings for this one
        /// check only.
        /// </summary>
        private IDictionary<string, string> _connectionSettingsOverrides;

        /// <summary>
        /// Per-request state written by the steps in registration order and read at the end by
        /// CheckIntegrationAuth.
        /// </summary>
        private UploadConfiguration _uploadConfiguration;
        private IIntegrationInstance _integrationInstance;
        private IFilterContext _filter;
        private ClientAuthorisation _clientAuthorisation;

        public AuthorisedToSubmitAction(
            string pageId,
            IPageService pageService,
            IAuthenticationService identityService,
            IIntegrationService integrationService,
            ISessionService sessionService,
            IPermissionsService authz
        ) : base(pageId, pageService, identityService, sessionService, authz)
        {
            _integrationService = integrationService;
            // Order matters: GetIntegration casts _uploadConfiguration.Settings, and both session
            // steps dereference _integrationInstance, so running a step before the one that sets
            // its input would throw a NullReferenceException.
            AddAction(GetUploadConfiguration);
            AddAction(GetIntegration);
            AddAction(InitialiseInjector);
            AddAction(RecoverSessionCredentials);
            AddAction(GetClientAuthorisation);
            AddAction(CheckIntegrationAuth);
        }

        private Task<HttpResponseMessage> GetUploadConfiguration(CancellationToken ct)
        {
            try
            {
                // Page needs to be a fielded page as we use the field
                if (Page is RIAPage fieldedPage)
                {
                    // Check if we have an upload configuration
                    if (!(fieldedPage.SubmitConfiguration is UploadConfiguration uploadConfiguration))
                    {
                        // A fielded page whose submit configuration is not an upload is answered
                        // with a 200 naming that configuration's type, or a null type when the
                        // page has no configuration at all.
                        var response = new SubmitAuthorisedResponseModel
                        {
                            SubmitType = fieldedPage.SubmitConfiguration?.Type,
                        };
                        return Task.FromResult(this.Ok(response));
                    }
                    _uploadConfiguration = uploadConfiguration;
                }
                else
                {
                    // Any page that is not an RIAPage gets 501 Not Implemented, with its page type
                    // in the message.
                    return Task.FromResult(Request.CreateResponse(HttpStatusCode.NotImplemented,
                        $"Method is not implemented for page type {Page.PageType}"));
                }
            }
            catch (Exception)
            {
                throw;
            }

            // Null means this step has no reply of its own, and _uploadConfiguration is now set
            // for GetIntegration.
            return null;
        }

        private async Task<HttpResponseMessage> GetIntegration(CancellationToken ct)
        {
            try
            {
                // The cast requires IntegrationFunctionSettings; any other settings type throws
                // InvalidCastException, which the catch turns into a 500 carrying the exception,
                // just as it does for failures inside GetInstance.
                _integrationInstance = await _integrationService.GetInstance(((IntegrationFunctionSettings)_uploadConfiguration.Settings).IntegrationId, ct);
                if (_integrationInstance == null)
                {
                    // Integration does not exist
                    return this.Request.CreateResponse(HttpStatusCode.InternalServerError,
                        "Integration not configured");
                    
                }
            }
            catch (Exception e)
            {
                return this.Request.CreateErrorResponse(HttpStatusCode.InternalServerError, e);
            }

            return null;
        }

        protected Task<HttpResponseMessage> InitialiseInjector(CancellationToken ct)
        {
            // The password comes from the session's top-level credentials; with no session or no
            // credentials an empty string is passed instead of null.
            _filter = new FilterContextBuilderFactory()
                .Default()
                .AddCurrentUser()
                .AddIntegrationCredentials(GetSession()?.Credentials?.Password ?? string.Empty)
                .Build();

            return Continue();
        }

        protected Task<HttpResponseMessage> RecoverSessionCredentials(CancellationToken arg)
        {
            var session = GetSession();
            // Only credentials stored under this integration's Id are used; without a session, a
            // matching entry or credentials, _connectionSettingsOverrides stays null and is passed
            // on as null.
            if (session != null && session.TryGetIntegration(_integrationInstance.Id, out var integrationSessionModel))
            {
                if (integrationSessionModel.Credentials != null)
                {
                    _connectionSettingsOverrides = new Dictionary<string, string>();
                    _connectionSettingsOverrides["Username"] = integrationSessionModel.Credentials.Username;
                    _connectionSettingsOverrides["Password"] = integrationSessionModel.Credentials.Password;
                }
            }

            return Continue();
        }

        protected Task<HttpResponseMessage> GetClientAuthorisation(CancellationToken ct)
        {
            var session = GetSession();
            // Same lookup as RecoverSessionCredentials; when it fails, _clientAuthorisation stays
            // null and the check runs without it.
            if (session != null && session
                .TryGetIntegration(_integrationInstance.Id, out var integrationSessionModel))
            {
                _clientAuthorisation = integrationSessionModel.ClientAuthorisation;
            }

            return Continue();
        }

        private async Task<HttpResponseMessage> CheckIntegrationAuth(CancellationToken ct)
        {
            var result = await _integrationService.CheckUserAuth(_integrationInstance, _filter, _clientAuthorisation, _connectionSettingsOverrides, ct);
            // Example: a NotAuthorised result whose first error is "expired" gives a 401 whose
            // Message is "expired"; when Errors is null, Message is null.
            switch (result.StatusCode)
            {
                case CheckUserAuthResponseStatusCode.Success:
                    var model = new SubmitAuthorisedResponseModel
                    {
                        SubmitType = _uploadConfiguration.Type,
                        UploadIntegrationId = ((IntegrationFunctionSettings)_uploadConfiguration.Settings).IntegrationId,
                        UploadIntegrationName = _integrationInstance.Name
                    };
                    return this.Ok(model);

                case CheckUserAuthResponseStatusCode.NotAuthorised:
                    var errModel = new SubmitUnauthorisedErrorModel
                    {
                        SubmitType = _uploadConfiguration.Type,
                        UploadIntegrationId = ((IntegrationFunctionSettings)_uploadConfiguration.Settings).IntegrationId,
                        UploadIntegrationName = _integrationInstance.Name,
                        Message = result.Errors?.FirstOrDefault()
                    };
                    return this.Request.CreateResponse(HttpStatusCode.Unauthorized, errModel);
                // Any other status code becomes a 500 whose body is the first error, or null when
                // Errors is null.
                default:
                    return this.Request.CreateResponse(HttpStatusCode.InternalServerError, result.Errors?.FirstOrDefault());
            }
        }

        /// <summary>
        /// Callers create the action from a page id alone; the delegate's producer has to supply
        /// every other constructor argument.
        /// </summary>
        public delegate AuthorisedToSubmitAction Factory(string pageId);
    }
}
