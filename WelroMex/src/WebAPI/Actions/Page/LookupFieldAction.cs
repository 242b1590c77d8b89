/*
 * Generic base for actions on lookup fields that forwards its dependencies to FieldAction and adds
 * no behaviour.
 */
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Authentication;
using PriraTor.WebApps.Authorization;
using WelroMex.Pages;
using WelroMex.Session;

namespace WelroMex.WebAPI.Actions.Page
{
    public class LookupFieldAction<TField> : FieldAction<TField>
        where TField : LookupField
    {
        /// <summary>
        /// Protected, so this class can only be created through a subclass even though it is not
        /// abstract.
        /// </summary>
        protected LookupFieldAction(string pageId, string fieldId, IPageService pageService,
            IAuthenticationService identityService, ISessionService sessionService, IPermissionsService authz) 
            : base(pageId, fieldId, pageService, identityService, sessionService, authz)
        {
        }
    }
}
