using System.Threading;
using System.Threading.Tasks;
using System.Web.Mvc;
using WelroMex.API.Administration.License.Requests;
using MediatR;

namespace WelroMex.Controllers
{
    /// <summary>
    /// The licence status screen, where the licensed screens send a user they refuse, with their message.
    /// </summary>
    public class LicenseController : Controller
    {
        private readonly IMediator _mediator;

        public LicenseController(IMediator mediator)
        {
            _mediator = mediator;
        }

        [HttpGet]
        public async Task<ActionResult> Status(string message, CancellationToken cancellationToken)
        {
            ViewBag.Message = message;
            return View(await _mediator.Send(new GetLicenseRequest(), cancellationToken));
        }
    }
}
