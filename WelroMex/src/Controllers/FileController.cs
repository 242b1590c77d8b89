using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Mvc;
using MediatR;
using Microsoft.EntityFrameworkCore;
using PriraTor.WebApps.Indexing.ReadModel;
using WelroMex.API.Pages.Indexing.Requests;

namespace WelroMex.Controllers
{
    /// <summary>
    /// The history of an indexing item's file: where the indexing screens' History link leads
    /// (GetItemHistoryRedirectQueryHandler). The item's history request checks that the user may view its queue.
    /// </summary>
    [Authorize]
    public class FileController : Controller
    {
        private readonly IMediator _mediator;
        private readonly IndexingReadContext _readModel;

        public FileController(IMediator mediator, IndexingReadContext readModel)
        {
            _mediator = mediator;
            _readModel = readModel;
        }

        [HttpGet]
        public async Task<ActionResult> History(Guid fileId, CancellationToken ct)
        {
            var item = _readModel.Items.AsNoTracking().FirstOrDefault(i => i.File.Id == fileId);
            if (item == null)
                return HttpNotFound();

            try
            {
                return View(await _mediator.Send(new GetItemHistoryRequest(item.Id), ct));
            }
            catch (System.Web.Http.HttpResponseException)
            {
                return HttpNotFound();
            }
        }
    }
}
