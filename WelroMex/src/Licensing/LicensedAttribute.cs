using System;
using System.Web.Mvc;
using System.Web.Routing;
using PriraTor.WebApps.Licensing;

namespace WelroMex.Licensing
{
    /// <summary>
    /// Lets the actions of a controller run only when the product licence is valid and lists the
    /// module enabled; otherwise the user is sent to the licence status screen with the refusal.
    /// Actions marked with <see cref="SkipLicenseAttribute"/> are not checked.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
    public class LicensedAttribute : ActionFilterAttribute
    {
        public LicensedAttribute(string module)
        {
            Module = module;
        }

        public string Module { get; }

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            if (filterContext.ActionDescriptor.IsDefined(typeof(SkipLicenseAttribute), true))
            {
                return;
            }

            var licenseManager = (ILicenseManager) DependencyResolver.Current.GetService(typeof(ILicenseManager));
            if (licenseManager == null || !licenseManager.TryGetModule(Module, out var module) || !module.Enabled)
            {
                filterContext.Result = new RedirectToRouteResult(new RouteValueDictionary(new { controller = "License", action = "Status",
                    message = $"It appears you are not licensed to run the {Module} module." }));
            }
        }
    }
}
