/*
 * Serves the indexing screens of an app page: the queue list and overview, item detail and its
 * process, save, split, move and download actions, plus the pre-processing and processing status
 * screens. Each action builds a request, sends it through the mediator and either renders the
 * returned model or redirects to a URL that the handler returns. A filter string travels from
 * Detail through the posts and back onto the returned list URL, so the user keeps the filtered
 * view. After a pre-processor is cancelled, retried, skipped or removed, the page and queue ids in
 * the response lead back to that pre-processing screen.
 */
using System;
using System.IO;
using Serilog;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using PriraTor.WebApps.Indexing;
using MediatR;
using Microsoft.AspNetCore.WebUtilities;
using WelroMex.MVC.Models.Indexing;
using WelroMex.MVC.Models.RIA;
using WelroMex.MVC.Pages.Indexing.Models;
using WelroMex.MVC.Pages.Indexing.Requests;
using WelroMex.MVC.Queries.Indexing;
using WelroMex.Pages.RIA.Queries;
using WelroMex.Pages;
using WelroMex.Application.Pages.Indexing.Queries;
using WelroMex.Models.RIA;

namespace WelroMex.Controllers
{
    [Authorize]
    [WelroMex.Licensing.Licensed("RIA")]
    public class RIAController : Controller
    {
        private readonly IMediator _mediator;
        /// <summary>
        /// Used only to read pre-processing job logs; everything else goes through the mediator.
        /// </summary>
        private readonly IPreProcessingRepository _jobRepository;

        private readonly ILogger _logger = Log.ForContext<RIAController>();
        

        public RIAController(IMediator mediator, IPreProcessingRepository jobRepository)
        {
            _mediator = mediator;
            _jobRepository = jobRepository;
        }

        [HttpGet]
        [Route("indexing/pages/{pageId}", Name = "Index")]
        public ActionResult Index(string pageId)
        {
            // The List redirect happens only when a page id is present and the request is
            // authenticated; otherwise the Index view renders.
            if (pageId != null)
            {
                if (Request.IsAuthenticated)
                    return RedirectToAction("List", new {pageId});
            }
            return View();
        }
  
        [HttpGet]
        [Route("indexing/pages/{pageId}/queues/{queueId=default}/list")]
        public async Task<ActionResult> List(string pageId, CancellationToken ct, string queueId = null,
                                              string filter = null, bool showItemMissingMessage = false)
        {
            // The route's literal "default" queue is sent as a null queue id, so
            // "/queues/default/list" and an omitted queue produce the same query.
            var response = await _mediator.Send(new WelroMex.MVC.Pages.Indexing.Queries.GetListQueue.Request(pageId, queueId == "default" ? null : queueId, User, filter), ct);

            ViewBag.Title = response.PageName;
            ViewBag.SubTitle = "List Items";

            // Detail sets this flag when the requested item no longer exists, so the list can
            // explain the redirect.
            ViewBag.ItemMissingMessage = showItemMissingMessage;

            return View(response);
        }

        /// <summary>
        ///     Overview summary of the Indexing aspect of the system
        /// </summary>
        /// <remarks>returns an indexing overview model </remarks>
        [HttpGet]
        [Route("indexing/pages/{pageId}/queues", Name = "Overview")]
        public async Task<ActionResult> Overview(string pageId,CancellationToken ct)
        {
            // Both exceptions below answer 404, so the response is the same whether the page is
            // missing or access was denied; any other exception propagates.
            try
            {
                var response = await _mediator.Send(new WelroMex.MVC.Commands.RIA.Overview.Request(pageId), ct);
                return View(response);
            }
            catch (AppPageNotFoundException)
            {
                _logger.Information("Requested app page could not be found");
                return HttpNotFound();
            }
            catch (UnauthorizedAccessException)
            {
                _logger.Information("User requested access to overview, but was denied");
                return HttpNotFound();

            }
        }

        [HttpGet]
        [Route("indexing/search", Name = "Search")]
        [Authorize]
        public async Task<ActionResult> Search(string pageId, string queueId)
        {
            // Only the ids reach the view; no query runs here.
            return View(new SearchModel
            {
                PageId = pageId,
                QueueId = queueId
            });
        }

        [HttpGet]
        [Route("indexing/searchall", Name = "SearchAll")]
        [Authorize]
        public async Task<ActionResult> SearchAll(string term = "")
        {
            return View(new SearchAllModel()
           {
                Term = term
            });
        }

        /// <summary>
        /// Redirects to current page item is on
        /// </summary>
        [HttpGet]
        [Route("indexing/pages/{pageId}/queues/{queueId}/items/{itemId}/history")]
        public async Task<ActionResult> History(string pageId, string queueId, string itemId)
        {
            // The handler works out where the item now is and returns that URL; no cancellation
            // token is passed.
            var url = await _mediator.Send(new GetItemHistoryRedirectQuery(pageId, queueId, itemId));
            return Redirect(url);
        }
        
        [HttpGet]
        [Route("indexing/pages/{pageId}/queues/{queueId}/items/{itemId}")]
        public async Task<ActionResult> Detail(string itemId, string queueId, string pageId, CancellationToken ct, string filter = null)
        {
            // A queue id that is not a GUID, such as "default", gives a null SourceQueueId.
            var response = await _mediator.Send(new ItemDetailRequest(itemId, User) {SourceQueueId = Guid.TryParse(queueId, out var guid) ? guid : (Guid?)null }, ct);
            // A null response means the item was not found, and the user goes back to the list
            // with the missing-item message shown.
            if (response == null)
                return RedirectToAction("List", new {pageId, queueId, showItemMissingMessage = true});

            ViewBag.Title = response.Page.Name;
            ViewBag.SubTitle = "View Item";
            ViewBag.FullWidth = true;
            // Kept in the view so that later posts can carry the same filter back to the list.
            ViewBag.Filter = filter;

            return View(response);
        }
        [HttpPost]
        [Route("indexing/pages/{pageId}/queues/{queueId=default}/item/{itemId}/process")]
        public async Task<ActionResult> Process(FormCollection formCollection, string pageId, string queueId, string itemId, string buttonAction, string sourceQueueId, CancellationToken ct, string filter = null)
        {
            // Processing is awaited before the redirect is worked out; if it throws, no redirect
            // is computed and the exception propagates.
            await _mediator.Send(new WelroMex.Presentation.MVC.Commands.Pages.Indexing.ProcessItem.Request(itemId, buttonAction, formCollection), ct);
            var redirectTo = await _mediator.Send(new ProcessCompleted.Request(pageId, User, sourceQueueId, filter){QueueId = queueId}, ct);

            return Redirect(redirectTo);
        }

        [HttpPost]
        [Route("indexing/items/{itemId}/save")]
        public async Task<ActionResult> SaveItem(Guid itemId, FormCollection formCollection, CancellationToken ct, string filter = null)
        {
            var redirectTo = await _mediator.Send(new SaveItemRequest(itemId, formCollection, User, filter), ct);
            
            return Redirect(redirectTo);
        }

        [HttpPost]
        [Route("indexing/items/{itemId}/split")]
        public async Task<ActionResult> SplitDocument(Guid itemId, FormCollection formCollection, CancellationToken ct,
                                                        string filter = null)
        {
            // The posted form is saved before the split is requested, using the same form
            // collection.
            await _mediator.Send(new SaveItemRequest(itemId, formCollection, User, filter), ct);

            var pageNumber = formCollection["splitPageNumber"];
            var copyMetaData = formCollection["copyMetadata"];
            var newName=formCollection["newDocumentName"];

            // Convert turns a missing field into 0 or false, but a value such as "abc" for the
            // page number, or anything other than "true" or "false" for copyMetadata, throws
            // FormatException.
            var request = new SplitDocumentRequest(Convert.ToInt32(pageNumber), newName,
                                                   Convert.ToBoolean(copyMetaData), itemId, formCollection, filter);

            var redirectTo = await _mediator.Send(request, ct);
            return Redirect(redirectTo);
        }

        [HttpPost]
        [Route("indexing/items/{itemId}/move")]
        public async Task<ActionResult> MoveItem(string itemId, FormCollection formCollection, string sourceQueueId,
                                                   CancellationToken ct, string filter = null)
        {
            // As in Detail, a source queue id that is not a GUID becomes null.
            var redirectTo = await _mediator.Send(new MoveItemRequest(itemId, formCollection, User){SourceQueueId = Guid.TryParse(sourceQueueId, out var guid) ? guid : (Guid?)null}, ct);
            if (!(string.IsNullOrEmpty(filter)))
            {
                // AddQueryString encodes the value and picks the separator: "/list" becomes
                // "/list?filter=a", and "/list?x=1" becomes "/list?x=1&filter=a".
                redirectTo = QueryHelpers.AddQueryString(redirectTo, "filter", filter);
            }
            return Redirect(redirectTo);
        }

        /// <summary>
        ///     Gets the status of pre processor
        /// </summary>
        /// <param name="pageId">page id of associated host</param>
        /// <param name="queueId">queue id of concerned queue</param>
        [HttpGet]
        [Route("indexing/pages/{pageId}/queues/{queueId=default}/preprocessing", Name = "PreProcessing")]
        public async Task<ActionResult> PreProcessing(string pageId, string queueId, string preProcessorId = null)
        {
            // The pre-processor id is optional and is passed on only as given, together with the
            // user.
            var response = await _mediator.Send(new PreProcessingSummaryQuery(pageId, queueId, User)
            {
                PreProcessorId = preProcessorId
            });

            return View(response);
        }

        /// <summary>
        ///     Gets the status of processing
        /// </summary>
        /// <param name="pageId">page id of associated host</param>
        /// <param name="queueId">queue id of concerned queue</param>
        [HttpGet]
        [Route("indexing/pages/{pageId}/queues/{queueId=default}/processing", Name = "Processing")]
        public async Task<ActionResult> Processing(string pageId, string queueId)
        {
            // Unlike the pre-processing summary, this query gets neither the user nor a
            // cancellation token.
            var response = await _mediator.Send(new ProcessingSummaryQuery(pageId, queueId));

            return View(response);
        }


        [HttpGet]
        [Route("indexing/preprocessing/jobs/{jobId}")]
        public async Task<ActionResult> PreProcessingJobDetails(string jobId)
        {
            // Guid.Parse throws FormatException for a job id that is not a GUID; the download name
            // reuses the id string, giving "job-<id>.log".
            return File(_jobRepository.GetLog(Guid.Parse(jobId)), "text/plain", $"job-{jobId}.log");
        }


        [HttpPost]
        [Route("indexing/preprocessors/{processorId}/cancel", Name = "CancelProcessor")]
        public async Task<ActionResult> CancelProcessor(Guid processorId, CancellationToken cancellationToken)
        {
            var response = await _mediator.Send(new WelroMex.API.Pages.Indexing.Requests.CancelPreProcessor.Request(processorId), cancellationToken);

            // The handler's response supplies the page and queue, so the user returns to the
            // pre-processing screen the processor belonged to.
            return RedirectToAction("PreProcessing", new {pageId = response.pageId, queueId = response.queueId});
        }

        [HttpPost]
        [Route("indexing/preprocessors/{processorId}/retry", Name = "RetryProcessor")]
        public async Task<ActionResult> RetryProcessor(Guid processorId, CancellationToken cancellationToken)
        {
            var response =
                await _mediator.Send(
                    new WelroMex.MVC.Pages.Indexing.Requests.RetryPreProcessor.Request(processorId),
                    cancellationToken);

            // The anonymous member response.queueId takes the name queueId, giving the same route
            // values as in CancelProcessor.
            return RedirectToAction("PreProcessing", new {pageId = response.pageId, response.queueId});
        }

        [HttpPost]
        [Route("indexing/preprocessors/{processorId}/skip")]
        public async Task<ActionResult> SkipPreProcessor(Guid processorId, CancellationToken cancellationToken)
        {
            // Skipping is the only pre-processor action that passes the current user.
            var response =
                await _mediator.Send(new SkipPreProcessorRequest(processorId, User),
                    cancellationToken);

            return RedirectToAction("PreProcessing", new { pageId = response.pageId, response.queueId });
        }

        [HttpPost]
        [Route("indexing/preprocessors/{processorId}/remove")]
        public async Task<ActionResult> RemovePreProcessor(Guid processorId, CancellationToken cancellationToken)
        {
            var response =
                await _mediator.Send(new RemovePreProcessorRequest(processorId),
                    cancellationToken);

            return RedirectToAction("PreProcessing", new { pageId = response.pageId, response.queueId });
        }

        [HttpGet]
        [Route("indexing/items/{itemId}/download")]
        public async Task<ActionResult> DownloadFile(Guid itemId, CancellationToken cancellationToken)
        {
            // No file type is detected, so every item downloads as application/octet-stream under
            // the name the handler returns; FileStreamResult disposes the stream after writing it.
            var result = await _mediator.Send(new DownloadItemRequest(itemId), cancellationToken);
            return File(result.Stream, "application/octet-stream", result.Name);
        }
        
      

    }
}
