/*
 * Adds a stylesheet link to the page only when App_Data/Customisation/custom.css exists.
 */
using System.IO;
using System.Web.Mvc;

namespace WelroMex.MVC.Helpers
{
    public static class StylingExtension
    {
        public static MvcHtmlString IncludeCustomisedStyle(this HtmlHelper helper)
        {
            var url = new UrlHelper(helper.ViewContext.RequestContext).Content("~/Partial/GetCustomCss");

            var fileName = helper.ViewContext.RequestContext.HttpContext.Server.MapPath("~/App_Data/Customisation/custom.css");
            // The link points at the Partial/GetCustomCss action rather than at the file itself.
            // With no file, the method returns null, which Razor renders as nothing.
            return File.Exists(fileName) ? MvcHtmlString.Create($"<link rel=\"stylesheet\" href=\"{url}\"/>") : null;
        }
    }
}
