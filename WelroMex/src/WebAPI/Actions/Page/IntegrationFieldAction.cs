/*
 * Base for page-field actions whose field draws its data from an integration connector. Subclasses
 * queue the protected steps. GetIntegration resolves the instance named by the field's
 * ConnectorSource into Integration. RecoverSessionCredentials and GetClientAuthorisation then read
 * that instance's entry in the session, so GetIntegration must run before them. Stored credentials
 * land in Overrides, the field's settings are copied into IntegrationSettings, and
 * InitialiseInjector builds a filter context carrying the current user and the session's own
 * password.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Controllers;
using PriraTor.WebApps.Administration.Fields.Integration;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Authentication;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.Integrations.EIS;
using PriraTor.WebApps.Util.Filter;
using WelroMex.Integrations;
using WelroMex.Pages;
using WelroMex.Session;
using WelroMex.WebAPI.Models;

namespace WelroMex.WebAPI.Actions.Page
{
    public abstract class IntegrationFieldAction<TField> : FieldAction<TField>
        where TField : IntegrationField
    {
        private readonly IIntegrationService _integrationService;
        /// <summary>
        /// Starts empty for each action and gains Username and Password keys only when the session
        /// holds credentials for this integration.
        /// </summary>
        protected readonly IDictionary<string, string> Overrides;
        protected IFilterContext Filter { get; private set; }

        protected IntegrationFieldAction(string pageId, string fieldId, IPageService pageService,
            IAuthenticationService identityService, IIntegrationService integrationService,
            ISessionService sessionService, IPermissionsService authz) 
            : base(pageId, fieldId, pageService, identityService, sessionService, authz)
        {
            _integrationService = integrationService;
            Overrides = new Dictionary<string, string>();
        }

        protected async Task<HttpResponseMessage> GetIntegration(CancellationToken ct)
        {
            IIntegrationInstance integration;
            try
            {
                // Passes CancellationToken.None rather than ct, so cancelling the request does not
                // abort this lookup.
                integration = await _integrationService.GetInstance(CastField.ConnectorSource, CancellationToken.None);
            }
            catch (Exception ex)
            {
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex);
            }

            // A missing instance is reported as a 500 with a plain message, not as a not-found.
            if (integration == null)
            {
                return Request.CreateResponse(HttpStatusCode.InternalServerError, "Integration not configured");
            }

            Integration = integration;
            // Returns a null response on success; Integration is now set for the steps that
            // follow.
            return null;
        }

        public IIntegrationInstance Integration { get; private set; }
        public IDictionary<string, string> IntegrationSettings { get; private set; }

        protected IDictionary<string, string> GetFieldSettings()
        {
            // Builds a new dictionary from the field's settings; duplicate keys in Settings would
            // make ToDictionary throw.
            return CastField.Settings.ToDictionary(s => s.Key, s => s.Value);
        }

        protected Task<HttpResponseMessage> InitialiseInjector(CancellationToken ct)
        {
            var session = GetSession();
            Filter = new FilterContextBuilderFactory()
                .Default()
                .AddCurrentUser()
                .AddIntegrationCredentials(session?.Credentials?.Password ?? string.Empty)
                .Build();
            return null;
        }

        protected Task<HttpResponseMessage> GetFieldSettings(CancellationToken ct)
        {
            IntegrationSettings = GetFieldSettings();
            return Task.FromResult(default(HttpResponseMessage));
        }

        protected Task<HttpResponseMessage> RecoverSessionCredentials(CancellationToken arg)
        {
            var session = GetSession();
            // Integration must already be set by GetIntegration, otherwise reading Integration.Id
            // throws.
            if (session != null && session.TryGetIntegration(Integration.Id, out var sessionIntegration) &&
                sessionIntegration.Credentials != null)
            {
                Overrides["Username"] = sessionIntegration.Credentials.Username;
                Overrides["Password"] = sessionIntegration.Credentials.Password;
            }

            return Continue();
        }

        public PriraTor.IntegrationServices.Client.ClientAuthorisation ClientAuthorisation { get; private set; }

        protected Task<HttpResponseMessage> GetClientAuthorisation(CancellationToken ct)
        {
            var session = GetSession();
            // Unlike RecoverSessionCredentials, this copies the authorisation even when it is
            // null, as long as the session has an entry for this integration.
            if (session != null && session.TryGetIntegration(Integration.Id, out var sessionIntegration))
            {
                ClientAuthorisation = sessionIntegration.ClientAuthorisation;
            }

            return Continue();
        }
    }
}
