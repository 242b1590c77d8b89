/*
 * Registers MVC routes in match order. Requests for .axd resources are ignored, attribute routes
 * come next, then fixed prefixes for several sections, and last the conventional
 * controller/action/id fallback.
 */
using System.Web.Mvc;
using System.Web.Mvc.Routing;
using System.Web.Routing;

namespace WelroMex
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            routes.MapMvcAttributeRoutes();

            // RIA - Routes
            routes.MapRoute("RIAPage", "RIA/{action}/{urlname}/{folder}", new { controller = "RIA", action = "Index", urlname = UrlParameter.Optional });

            // Unlike FAA, the RIA and MTF routes give folder no default, so only URLs that include
            // a folder segment match them.
            routes.MapRoute("MTFPage", "MTF/{action}/{urlname}/{folder}", new { controller = "MTF", action = "Index", urlname = UrlParameter.Optional});

            // FAA - Routes
            routes.MapRoute("FAAPage", "FAA/{action}/{urlname}/{folder}", new { controller = "FAA", action = "Index", urlname = UrlParameter.Optional, folder = UrlParameter.Optional });

            // BCG - Routes
            routes.MapRoute("BCGPage", "BCG/{action}/{urlname}", new { controller = "BCG", action = "Index" });

            // FUA - Routes
            routes.MapRoute("FUAPage", "FUA/{action}/{urlname}", new { controller = "FUA", action = "Index" });

            // Any URL no earlier route has taken ends up here, with Home's Index action as the
            // default.
            routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Home", action = "Index", id = UrlParameter.Optional }
            );
        }

    }
}
