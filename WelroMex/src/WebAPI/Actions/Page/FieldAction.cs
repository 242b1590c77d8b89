/*
 * Base for page actions that target one field: after the page is confirmed to be a fielded page,
 * the field is looked up by its name and exposed through Field.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Infrastructure.Pages;
using PriraTor.WebApps.Authentication;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Integrations.EIS;
using WelroMex.Pages;
using WelroMex.Session;
using WelroMex.WebAPI.Models;

namespace WelroMex.WebAPI.Actions.Page
{
    public abstract class FieldAction : FieldedPageAction
    {
        protected FieldAction(
            string fieldId,
            string pageId,
            IPageService pageService,
            IAuthenticationService identityService,
            ISessionService sessionService,
            IPermissionsService authz
        ) : base(pageId, pageService, identityService, sessionService, authz)
        {
            // Base constructors run first, so this step is registered after CastPageToFielded, and
            // FieldedPage is already set when it runs.
            AddAction(ct => GetField(ct, fieldId));
        }

        private async Task<HttpResponseMessage> GetField(CancellationToken ct, string fieldId)
        {
            try
            {
                // Single throws when no field, or more than one field, has this name. Either case,
                // like any other exception here, becomes a 404 naming the field id.
                var field = new FindFieldConverterDecorator(FieldedPage.Fields)
                    .Single(f => f.FieldName == fieldId);
                Field = field;
            }
            catch (Exception)
            {
                return NotFound(new ResourceNotFoundResponseModel(ResourceNames.Field, "Field with provided ID does not exist", fieldId, null));
            }
            return null;
        }

        public Field Field { get; private set; }
    }
}
