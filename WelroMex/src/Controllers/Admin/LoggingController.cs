/*
 * Serves the admin logging page under the admin/logging route prefix: a GET that returns the
 * default view with no model.
 */
using System.Web.Mvc;
using WelroMex.Administration;


namespace WelroMex.Controllers.Admin
{
    [RoutePrefix("admin/logging")]
    public class LoggingController : Controller
    {
        private readonly SettingsManager _settings;
        public LoggingController(SettingsManager settings)
        {
            _settings = settings;
        }

        [Route]
        [HttpGet]
        public ActionResult Index()
        {
            return View();
        }
    }
}
