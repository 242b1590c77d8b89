/*
 * Constant operation URIs for forms pages. The alias names in Operations resolve to these same
 * strings, so changing a value here changes what those aliases check too.
 */
namespace PriraTor.WebApps.Authorization.Contracts.Pages.Forms
{
    /// <summary>
    /// Operation URIs on a forms page.
    /// </summary>
    public static class FormsOperations
    {
        public const string View = "http://webapps.prirator.com/authorization/operations/forms/page#view";

        public const string Create = "http://webapps.prirator.com/authorization/operations/forms/page#create";

        public const string Overview = "http://webapps.prirator.com/authorization/operations/forms/page#overview";
    }
}
