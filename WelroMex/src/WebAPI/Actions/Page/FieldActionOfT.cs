/*
 * Generic counterpart of FieldAction that finds a field by name, also requires it to be of type T,
 * and exposes it as CastField.
 */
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
    public abstract class FieldAction<T> : FieldedPageAction where T : Field
    {
        private readonly string _fieldId;
        /// <summary>
        /// Takes pageId before fieldId, the reverse of FieldAction's constructor.
        /// </summary>
        protected FieldAction(
            string pageId,
            string fieldId,
            IPageService pageService,
            IAuthenticationService identityService,
            ISessionService sessionService,
            IPermissionsService authz
        ) : base(pageId, pageService, identityService, sessionService, authz)
        {
            _fieldId = fieldId;
            AddAction(GetTypedField);
        }

        private async Task<HttpResponseMessage> GetTypedField(CancellationToken ct)
        {
            // The name filter runs before OfType, so a field with the right name but another type
            // gives a 404 naming T; with duplicate names, the first one of type T wins.
            var field = FieldedPage.Fields.Where(f => f.FieldName == _fieldId).OfType<T>().FirstOrDefault();
            if (field == null)
                return NotFound(new ResourceNotFoundResponseModel(ResourceNames.Field,
                $"Field ({typeof(T).Name}) with provided ID does not exist", _fieldId, null));

            CastField = field;

            return null;
        }

        public T CastField { get; private set; }
    }
}
