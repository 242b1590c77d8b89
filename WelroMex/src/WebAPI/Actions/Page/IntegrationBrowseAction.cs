/*
 * Base for browse actions on an integration field; it adds nothing beyond fixing the field type to
 * BrowseField.
 */
using System.Net.Http;
using PriraTor.WebApps.Administration.Fields.Integration;
using PriraTor.WebApps.Authentication;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Integrations.EIS;
using WelroMex.Pages;
using WelroMex.Session;
using WelroMex.WebAPI.Models;

namespace WelroMex.WebAPI.Actions.Page
{
    public abstract class IntegrationBrowseAction : IntegrationFieldAction<BrowseField>
    {
        /// <summary>
        /// Takes fieldId before pageId but passes them on to the base as pageId, fieldId.
        /// </summary>
        protected IntegrationBrowseAction(
            string fieldId,
            string pageId,
            IPageService pageService,
            IAuthenticationService identityService,
            IIntegrationService integrationService,
            ISessionService sessionService,
            IPermissionsService authz
        ) : base(pageId, fieldId, pageService, identityService, integrationService, sessionService, authz)
        {
        }
    }
}
