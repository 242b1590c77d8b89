/*
 * Binds the integration-field action steps to ConnectorSearchField, passing every dependency
 * straight to the base class.
 */
using PriraTor.WebApps.Administration.Fields.Integration;
using PriraTor.WebApps.Authentication;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Integrations.EIS;
using WelroMex.Pages;
using WelroMex.Session;

namespace WelroMex.WebAPI.Actions.Page
{
    /// <summary>
    /// Concrete, unlike its abstract base, so it can be created directly for search fields.
    /// </summary>
    public class IntegrationSearchAction : IntegrationFieldAction<ConnectorSearchField>
    {
        public IntegrationSearchAction(string pageId, string fieldId, IPageService pageService, IAuthenticationService identityService,
            IIntegrationService integrationService, ISessionService sessionService, IPermissionsService authz) 
            : base(pageId, fieldId, pageService, identityService, integrationService, sessionService, authz)
        {
        }
    }
}
