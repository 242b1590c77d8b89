using System.Threading;
using System.Threading.Tasks;
using System.Web.Mvc;
using MediatR;
using WelroMex.MVC.Pages.QuickLinks;

namespace WelroMex.Controllers
{
    /// <summary>
    /// Quick link pages send the user on to the page's link, with placeholders filled from the
    /// user.
    /// </summary>
    [Authorize]
    [WelroMex.Licensing.Licensed("QLA")]
    public class QLAController : Controller
    {
        private readonly IMediator _mediator;

        public QLAController(IMediator mediator)
        {
            _mediator = mediator;
        }

        [HttpGet]
        public async Task<ActionResult> Index(string id, CancellationToken cancellationToken = default)
        {
            var link = await _mediator.Send(new GetLink.Request(id, User), cancellationToken);
            return Redirect(link);
        }
    }
}
