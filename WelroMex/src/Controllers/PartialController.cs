/*
 * Renders shared layout pieces as child actions: menu, search, browser warning and footer parts.
 * It also serves client-cached images and CSS. The child actions block on the mediator with Result
 * because ASP.NET MVC child actions run synchronously. The GET endpoints await instead, and let
 * the browser cache responses for 600 seconds.
 */
using System;
using System.Web;
using System.Web.Mvc;
using WelroMex.MVC.Partial.Models;
using WelroMex.MVC.Partial.Requests;
using MediatR;

namespace WelroMex.Controllers
{
    public class PartialController : Controller
    {
	    private readonly IMediator _mediator;
	    private readonly LegacyQueueCreationFacade _legacyQueueCreationFacade;

	    public PartialController(IMediator mediator, LegacyQueueCreationFacade legacyQueueCreationFacade)
	    {
		    _mediator = mediator;
			_legacyQueueCreationFacade = legacyQueueCreationFacade;
		}

        [ChildActionOnly]
        public ActionResult Menu()
        {
	        // Creating the user's legacy queues runs every time the menu renders, before the menu
	        // items are fetched.
	        _legacyQueueCreationFacade.CreateQueuesForUser(User);
			var response = _mediator.Send(new GetMenuItemsRequest()).Result;

			return View(response);
		}

		[ChildActionOnly]
		public ActionResult Search()
	    {
		    var model = _mediator.Send(new GetSearchMenuRequest()).Result;
		    return View(model);
	    }

		[ChildActionOnly]
		public ActionResult BrowserWarning()
	    {
		    return View();
	    }

		[ChildActionOnly]
		public ActionResult FooterWarning()
	    {
		    var model = _mediator.Send(new GetFooterWarningRequest()).Result;
		    // The cast to object makes View treat the model as a model rather than as a view name.
		    return View((object) model);
	    }

	    [ChildActionOnly]
	    public ActionResult FooterCopyright()
	    {
		    var model = _mediator.Send(new GetFooterCopyrightRequest()).Result;
		    return View((object) model);
	    }

	    [HttpGet]
	    [OutputCache(Location = System.Web.UI.OutputCacheLocation.Client, Duration = 600)]
		public async System.Threading.Tasks.Task<ActionResult> GetImageField(Guid id, System.Threading.CancellationToken cancellationToken = default)
	    {
		    var response = await _mediator.Send(new GetImageFieldDataRequest(id), cancellationToken);
		    return File(response.Data, response.ContentType);
	    }

	    [HttpGet]
	    [OutputCache(Location = System.Web.UI.OutputCacheLocation.Client, Duration = 600)]
	    public async System.Threading.Tasks.Task<ActionResult> GetLogo(System.Threading.CancellationToken cancellationToken)
	    {
		    GetLogoImageResponse response = null;
		    try
		    {
			     // If building the result fails after the response arrived, the catch disposes the
			     // response before rethrowing.
			     response = await _mediator.Send(new GetLogoImageRequest(), cancellationToken);

			    if (response.Data == null)
			    {
				    // When no custom logo is stored, the bundled default logo is served instead.
				    return Redirect("~/Content/logo.png");
				}

			    return File(response.Data, response.ContentType);
		    }
		    catch
		    {
			    response?.Dispose();
			    throw;
		    }
		}

	    [HttpGet]
	    [OutputCache(Location = System.Web.UI.OutputCacheLocation.Client, Duration = 600)]
	    public async System.Threading.Tasks.Task<ActionResult> GetCustomCss(System.Threading.CancellationToken cancellationToken)
	    {
		    GetCustomCssResponse response = null;
		    try
		    {
			    response = await _mediator.Send(new GetCustomCssRequest(), cancellationToken);

			    if (!response.Exists)
			    {
				    // When no custom stylesheet exists, a 404 is returned and the layout simply
				    // gets no extra styles.
				    return HttpNotFound();
			    }

			    return File(response.Data, response.ContentType);
		    }
		    catch
		    {
			    response?.Dispose();
			    throw;
		    }
		}
	}
}
