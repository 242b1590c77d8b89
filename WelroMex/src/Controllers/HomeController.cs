using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using WelroMex.MVC.Partial.Models;
using WelroMex.MVC.Partial.Requests;
using MediatR;

namespace WelroMex.Controllers
{
	using System.Collections;
	using PriraTor.WebApps.Util.Encoding;
	using MVC.Home.Requests;
	using System.Threading.Tasks;

	/// <summary>
	/// Anonymous access covers every action here, including the catch-all page that routes unknown
	/// paths to the single-page application.
	/// </summary>
	[AllowAnonymous]
    public class HomeController : Controller
	{
		private readonly IMediator _mediator;
		private readonly EncodingHelper _encoding;

		public HomeController(IMediator mediator, EncodingHelper encoding)
		{
			_mediator = mediator;
			_encoding = encoding;
		}

		public async Task<ActionResult> Index()
		{
			IEnumerable<MenuItemModel> menu = await _mediator.Send(new HomePageRequest());
			
			return View(menu);
		}

        public ActionResult About()
        {
	        ViewBag.Message = "PriraTor WebApps";

	        return View();
        }


        /// <summary>
        /// Provides an action to route all unknown paths to.
        /// It is important that this route is the last to be registered.
        /// Provides direction to SPA controller.
        /// https://stackoverflow.com/questions/32509534/combining-angularjs-routing-with-asp-net-mvc
        /// </summary>
        /// <param name="route"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("spa")]
        public ActionResult SinglePageApplication(string route = null)
        {
	        // The route arrives Base64-encoded so a path with slashes survives as one segment; a
	        // missing route stays null and is passed to the view as is.
	        var urlName = route == null ? null : _encoding.FromBase64(route);
	       
	        // The object cast makes the string the view model; without it View(string) would treat
	        // it as a view name.
	        return View((object) urlName);
        }
    }
}
