/*
 * An ASP.NET Web API controller that serves indexing pages, queues, items, claims, search, routing
 * targets and item processors. Every action copies route, query or body values into a request
 * object, often adding the caller's principal, and sends it through the mediator. Most actions
 * hand the result straight back with Ok. Upload works differently: it reads a multipart body whose
 * first part must be JSON metadata and whose second is the file. It copies both parts to temp
 * files, sends the upload request with a stream over the file, reads the new item back by its id,
 * and deletes both temp files at the end. The thumbnail and file-data actions build their own
 * HttpResponseMessage so they can stream binary content under the content type the handler gives.
 */
using WelroMex.API.Pages.Indexing.Models;
using WelroMex.API.Pages.Indexing.Requests;
using static WelroMex.API.Pages.Indexing.Requests.BulkProcessItems;
using static WelroMex.API.Pages.Indexing.Requests.CreateQueue;
using static WelroMex.API.Pages.Indexing.Requests.ExecuteSearch;
using static WelroMex.API.Pages.Indexing.Requests.GetQueueTypes;
using static WelroMex.API.Pages.Indexing.Requests.GetRouteQueues;
using static WelroMex.API.Pages.Indexing.Requests.GetRoutePages;
using static WelroMex.API.Pages.Indexing.Requests.SearchParameters;
using static WelroMex.API.Pages.Indexing.Requests.UploadFile;
using WelroMex.API.Shared.Models;
using WelroMex.WebAPI.Commands.Page.RIA;
using WelroMex.WebAPI.Core;
using WelroMex.WebAPI.Filters;
using WelroMex.WebAPI.Swagger.Filters;
using MediatR;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Serilog;
using Swashbuckle.Swagger.Annotations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace WelroMex.API.Pages.Indexing
{
    /// <summary>
    /// Every route below starts with api/indexing, and the class-level Authorize means an
    /// unauthenticated caller reaches none of these actions.
    /// </summary>
    [RoutePrefix("api/indexing")]
    [Authorize]
    public class IndexingController : ApiController
    {
        /// <summary>
        /// The mediator is the only injected dependency, and each action sends all its work through
        /// it.
        /// </summary>
        private readonly IMediator _mediator;
        /// <summary>
        /// Serilog's ForContext tags entries with this controller's type. Only Upload writes to
        /// this logger, at debug level.
        /// </summary>
        private readonly ILogger _logger = Log.ForContext<IndexingController>();

        public IndexingController(IMediator mediator)
        {
            _mediator = mediator;
        }

        [HttpGet, Route("pages")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully queried pages available to user", typeof(IndexingPageModel[]))]
        public async Task<IHttpActionResult> GetPages([FromUri]string pageId = null)
        {
            // pageId comes from the query string and is optional; when it is left out, null goes
            // to the handler as is.
            var result = await _mediator.Send(new GetIndexingPagesRequest() { PageId = pageId });
            return Ok(result);
        }

        [HttpGet, Route("page/{pageId}")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully queried page configuration", typeof(IndexingPageConfiguration))]
        public async Task<IHttpActionResult> GetPageConfiguration(string pageId)
        {
            // The caller's principal goes along with the page id, so the same id may give
            // different results for different users, depending on the handler.
            var result = await _mediator.Send(new GetPageConfigurationRequest(pageId, User));
            return Ok(result);
        }


        [HttpGet, Route("queues")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully queried queues available", typeof(GetQueuesResponse))]
        public async Task<IHttpActionResult> GetQueues([FromUri] GetQueuesRequestParameters parameters = default, CancellationToken cancellationToken = default)
        {
            // The cancellation token is passed on, so the handler sees it when the client aborts
            // the request.
            var result = await _mediator.Send(new GetQueuesRequest(parameters), cancellationToken);
            return Ok(result);
        }

        [HttpPost, Route("queues")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully created a queue with provided name and type", typeof(IndexingQueueModel))]
        public async Task<IHttpActionResult> CreateQueue([FromBody]CreateQueueRequestModel payload, CancellationToken cancellationToken = default)
        {
            // Several request classes are brought in with using static, and each nests a type
            // named Request. The name must therefore be written out in full, or it would be
            // ambiguous.
            var result = await _mediator.Send(new Requests.CreateQueue.Request(payload, User), cancellationToken);
            return Ok(result);
        }

        [HttpGet, Route("queueTypes")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully queried queue types available", typeof(QueueTypeModel[]))]
        public async Task<IHttpActionResult> GetQueueTypes([FromUri] string pageId = null, [FromUri] string type = null, CancellationToken ct = default)
        {
            // pageId and type are both optional query values and reach the handler as null when
            // left out.
            var result = await _mediator.Send(new Requests.GetQueueTypes.Request(pageId, type), ct);
            return Ok(result);
        }

        [HttpPost]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully generated upload target definition. Can now accept binary data.", typeof(ItemDetail))]
        [MultipartRequest(typeof(PostCreateUploadRequestModel), typeof(WebAPI.Swagger.Filters.File))]
        [Route("upload")]
        public async Task<IHttpActionResult> Upload(CancellationToken ct)
        {
            // A body that is not multipart is turned away with 415 before any content is read.
            if (!Request.Content.IsMimeMultipartContent())
                throw new HttpResponseException(HttpStatusCode.UnsupportedMediaType);

            _logger.Debug("Copying multi-part data to disk");

            // The parameterless-provider overload of ReadAsMultipartAsync buffers every part in
            // memory before the checks below look at them.
            var provider = await Request.Content.ReadAsMultipartAsync(ct);

            // Ensure the file exists in the request
            var metadataFile = provider.Contents.FirstOrDefault();

            // Order matters: the first part is taken as the metadata and the second as the file.
            if (metadataFile == null)
            {
                return BadRequest("Request needs a valid metadata file declaration");
            }

            // Only the media type is compared, so a charset parameter on the header still passes.
            // A part with no Content-Type header gives null here and is refused.
            if (metadataFile.Headers.ContentType?.MediaType != "application/json")
            {
                return BadRequest("First file was not valid metadata");
            }

            // Any parts after the second are never read.
            var filePart = provider.Contents.Skip(1).FirstOrDefault();

            if (filePart == null)
            {
                return BadRequest("Request needs a valid file to upload");
            }

            _logger.Debug("Copying metadata model to disk");

            // GetTempFileName makes an empty file on disk right away. That is why a failed copy
            // deletes it before the exception is rethrown.
            var metadataTemp = Path.GetTempFileName();
            try
            {
                using (var fs = new FileStream(metadataTemp, FileMode.Create))
                {
                    await metadataFile.CopyToAsync(fs);
                }
            }
            catch
            {
                if (System.IO.File.Exists(metadataTemp)) System.IO.File.Delete(metadataTemp);
                throw;
            }


            // The file part gets its own temp file, with the same delete-then-rethrow handling if
            // its copy fails.
            var fileTemp = Path.GetTempFileName();
            try
            {
                using (var fs = new FileStream(fileTemp, FileMode.Create))
                {
                    await filePart.CopyToAsync(fs);
                }
            }
            catch
            {
                if (System.IO.File.Exists(fileTemp)) System.IO.File.Delete(fileTemp);
                throw;
            }

            // The finally block deletes both temp files whether deserialising, uploading or the
            // item lookup succeeds or throws.
            try
            {

                _logger.Debug("Deserialising metadata model");

                PostCreateUploadRequestModel metadata;
                // The metadata is read back from its temp file and deserialised with a default
                // JsonSerializer, so no global formatter settings apply to it.
                using (var fs = new FileStream(metadataTemp, FileMode.Open))
                using (var sr = new StreamReader(fs))
                using (var jr = new JsonTextReader(sr))
                {
                    var serialiser = JsonSerializer.Create();
                    metadata = serialiser.Deserialize<PostCreateUploadRequestModel>(jr);
                }

                Guid itemId;
                // The stream over the uploaded file stays open only while the upload handler runs
                // and is disposed once it returns, so the handler must finish reading it before
                // then.
                using (var fs = new FileStream(fileTemp, FileMode.Open))
                {
                    itemId = await _mediator.Send(new Requests.UploadFile.Request(metadata, fs, User), ct);
                }

                // The upload handler returns a Guid. It is turned into a string to fetch the new
                // item, with AllowIndexed set to true, and that item becomes the response body.
                var item = await _mediator.Send(new GetItemRequest(itemId.ToString()) { AllowIndexed = true }, ct);

                return Ok(item);
            }
            finally
            {
                if (System.IO.File.Exists(fileTemp)) System.IO.File.Delete(fileTemp);
                if (System.IO.File.Exists(metadataTemp)) System.IO.File.Delete(metadataTemp);
            }
        }

        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully queried a queue", typeof(QueueDetails))]
        [SwaggerResponse(HttpStatusCode.NotFound, "Could not find resource")]
        [Route("queues/{queueId}")]
        public async Task<IHttpActionResult> GetQueue(string queueId)
        {
            // Unlike most actions, this one passes no cancellation token to the handler.
            var result = await _mediator.Send(new GetQueueDetailsRequest(queueId));
            return Ok(result);
        }

        [HttpPut]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully suspended queue", typeof(void))]
        [Route("queues/{queueId}/suspended")]
        public async Task<IHttpActionResult> SuspendQueue(string queueId, CancellationToken cancellationToken)
        {
            // Suspension is treated as a sub-resource: PUT on queues/{queueId}/suspended suspends
            // the queue, and DELETE on the same route calls ResumeQueue.
            await _mediator.Send(new SuspendQueue(queueId, User), cancellationToken);
            return Ok();
        }

        [HttpDelete]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully resumed the queue", typeof(void))]
        [Route("queues/{queueId}/suspended")]
        public async Task<IHttpActionResult> ResumeQueue(string queueId, CancellationToken cancellationToken)
        {
            await _mediator.Send(new ResumeQueue(queueId, User), cancellationToken);
            return Ok();
        }

        [HttpPost]
        [SwaggerResponse(HttpStatusCode.OK, "Close queue request accepted", typeof(void))]
        [Route("queues/{queueId}/close")]
        public async Task<IHttpActionResult> CloseQueue(string queueId, CancellationToken cancellationToken)
        {
            await _mediator.Send(new CloseQueue(queueId, User), cancellationToken);
            // StatusCode(HttpStatusCode.OK) sends an empty 200, the same as the Ok() used by the
            // suspend and resume actions.
            return StatusCode(HttpStatusCode.OK);
        }

        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully queried items in queue", typeof(GetItemsInQueueResponse))]
        [Route("queues/{queueId}/items")]
        public async Task<IHttpActionResult> GetItems(Guid queueId, [FromUri] GetItemsInQueueRequestParameters parameters, CancellationToken cancellationToken = default)
        {
            // queueId is bound as a Guid here, while most other queue actions take it as a string.
            // The paging or filter parameters come from the query string.
            var result = await _mediator.Send(new GetItemsInQueueRequest(queueId, parameters), cancellationToken);
            return Ok(result);
        }

        [HttpGet]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully retrieved index item data", typeof(ItemModel))]
        [SwaggerResponse(HttpStatusCode.NotFound, "Could not find resource")]
        [Route("pages/{pageId}/queues/{queueId}/items/{itemId}")]
        public async Task<IHttpActionResult> GetIndexItem(string pageId, string queueId, string itemId)
        {
            var result = await _mediator.Send(new GetItemDetail(User, pageId, queueId, itemId));

            // Only this action's response is written with indented, camelCase property names,
            // instead of the controller's usual formatter.
            return Json(result, new JsonSerializerSettings
            {
                Formatting = Formatting.Indented,
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            });
        }


        [HttpGet]
        [SwaggerFileResponse(HttpStatusCode.OK, "Successfully found, and returned thumbnail")]
        [Route("items/{itemId}/thumbnail")]
        [Cache(Duration = 30)]
        public async Task<IHttpActionResult> GetItemThumbnail(string itemId, CancellationToken cancellationToken, string size = null)
        {
            // size is an optional query value; when it is left out, null goes to the handler as
            // the thumbnail size.
            var result = await _mediator.Send(new GetThumbnailRequest(itemId, User) { Size = size }, cancellationToken);

            // The response message is built by hand so the handler's stream is sent as the body,
            // not serialised as an object.
            var response = new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StreamContent(result.Data),
            };

            // An attachment disposition with the handler's Name asks the client to treat the
            // thumbnail as a download under that file name.
            response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = result.Name
            };

            // MediaTypeHeaderValue.Parse throws if the handler's ContentType string is not a valid
            // media type, and the request then fails with no thumbnail.
            response.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(result.ContentType);

            return ResponseMessage(response);
        }

        [HttpPut]
        [Route("items/{itemId}/claim")]
        [SwaggerResponse(HttpStatusCode.OK, "Claim is either accepted, or already claimed and active", typeof(void))]
        [SwaggerResponse(HttpStatusCode.Conflict, "Claim is not possible, as it is already held by another user", typeof(void))]
        public async Task<IHttpActionResult> ClaimItem(string itemId, bool locking = false)
        {
            // locking comes from the query string and defaults to false. Whatever the handler
            // returns is sent with 200; the conflict response listed above can only come from the
            // handler.
            var result = await _mediator.Send(new ClaimItemRequest(itemId, User) { Locking = locking });

            return Ok(result);
        }

        [HttpDelete]
        [Route("items/{itemId}/claim")]
        [SwaggerResponse(HttpStatusCode.NoContent, "Claim successfully cleared", typeof(void))]
        [SwaggerResponse(HttpStatusCode.NotFound, "Document not currently claimed", typeof(void))]
        [SwaggerResponse(HttpStatusCode.Forbidden, "Request user was not able to clear the claim", typeof(void))]
        public async Task<IHttpActionResult> ReleaseClaim(string itemId, CancellationToken cancellationToken)
        {
            // Only the item id is sent here, not the caller's principal. On success the response
            // is 204 with no body.
            await _mediator.Send(new ReleaseClaimRequest(itemId), cancellationToken);
            return StatusCode(HttpStatusCode.NoContent);
        }

        [HttpGet]
        [Route("items/{itemId}/claim")]
        [SwaggerResponse(HttpStatusCode.OK, "Claim successfully found", typeof(Claim))]
        [SwaggerResponse(HttpStatusCode.NotFound, "Document not found", typeof(void))]
        [SwaggerResponse(HttpStatusCode.Forbidden, "Request user was not able to clear the claim", typeof(void))]
        public async Task<IHttpActionResult> GetClaim(string itemId, CancellationToken cancellationToken)
        {
            // Only the item id is sent, the same as for ReleaseClaim.
            var result = await _mediator.Send(new GetItemClaimRequest(itemId), cancellationToken);
            return Ok(result);
        }


        [HttpGet]
        [SwaggerFileResponse(HttpStatusCode.OK, "Successfully retrieved item data")]
        [SwaggerResponse(HttpStatusCode.NotFound, "Could not find resource")]
        [Route("pages/{pageId}/queues/{queueId}/items/{itemId}/files/{fileId}/data")]
        public async Task<IHttpActionResult> GetIndexItemFile(string pageId, string queueId, string itemId, string fileId, CancellationToken ct)
        {
            // All four ids come from the route and go to the query in route order.
            var result = await _mediator.Send(new GetIndexItemFileQuery(pageId, queueId, itemId, fileId), ct);

            // The handler's Data is wrapped in TemporaryFileContext as the response content, and
            // its Mime string is parsed into the Content-Type header, which throws if that string
            // is malformed.
            var httpResult = new HttpResponseMessage
            {
                Content = new TemporaryFileContext(result.Data)
                {
                    Headers =
                    {
                        ContentType = MediaTypeHeaderValue.Parse(result.Mime)
                    }
                },
                StatusCode = HttpStatusCode.OK
            };

            return ResponseMessage(httpResult);
        }

        /// <summary>
        /// This Authorize repeats the class-level attribute and adds no further rule.
        /// </summary>
        [HttpGet]
        [Authorize]
        [Route("search")]
        [SwaggerResponse(HttpStatusCode.OK, "Analysed available search parameters", typeof(SearchSet))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Not authorised to search this/these resources")]
        public async Task<IHttpActionResult> GetSearchParameters(string pageId = null)
        {
            // pageId is optional, so a null page id reaches the handler when the query value is
            // left out.
            var result = await _mediator.Send(new Requests.SearchParameters.Request(User, pageId));
            return Ok(result);
        }

        [HttpPost]
        [Authorize]
        [Route("search")]
        [SwaggerResponse(HttpStatusCode.OK, "Search executed successfully", typeof(SearchResults))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Not authorised to search this/these resources")]
        public async Task<IHttpActionResult> ExecuteSearch([FromBody] ExecuteSearchRequest model)
        {
            // RequestContext.Principal is the same principal that User gives in Web API 2, used
            // here under its other name.
            var result = await _mediator.Send(new Requests.ExecuteSearch.Request(model, RequestContext.Principal));

            return Ok(result);
        }

        [HttpPost]
        [Authorize]
        [Route("riasearch")]
        [SwaggerResponse(HttpStatusCode.OK, "Search executed successfully", typeof(SearchResults))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Not authorised to search this/these resources")]
        public async Task<IHttpActionResult> ExecuteRIASearch([FromBody] string term)
        {
            // term is bound from the body as a bare string, so the JSON formatter expects a JSON
            // string literal, quotes included, not an object. No principal is passed to this
            // search.
            var result = await _mediator.Send(new SearchRequest(term));

            return Ok(result);
        }

        [HttpGet, Route("items/{itemId}/actions/route/targets/pages")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully listed pages for routing", typeof(IndexingPageModel[]))]
        public async Task<IHttpActionResult> GetRouteTargetPages(string itemId, CancellationToken cancellationToken = default)
        {
            // Lists the pages that the given item can be routed to, as found by the handler for
            // that item id.
            var result = await _mediator.Send(new Requests.GetRoutePages.Request(itemId), cancellationToken);
            return Ok(result);
        }

        [HttpGet, Route("items/{itemId}/actions/route/targets/queues")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully listed queues for routing", typeof(IndexingQueueModel[]))]
        public async Task<IHttpActionResult> GetRouteTargetQueues(string itemId, [FromUri] string targetPageId = null, CancellationToken cancellationToken = default)
        {
            // targetPageId is optional; when it is left out, the handler gets null as the target
            // page for the queue list.
            var result = await _mediator.Send(new Requests.GetRouteQueues.Request(itemId, targetPageId), cancellationToken);
            return Ok(result);
        }

        [HttpPost, Route("queues/{queueId}/process/bulk")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully started processing of item(s)", typeof(Dictionary<Guid, ItemProcessor>))]
        public async Task<IHttpActionResult> BulkProcessItems(string queueId, BulkProcessItemsRequest request)
        {
            // request has no binding attribute, but Web API binds complex types from the body by
            // default. This action passes no cancellation token.
            var result = await _mediator.Send(new Requests.BulkProcessItems.Request(queueId, request, User));
            return Ok(result);
        }

        [HttpPost, Route("processors/status")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully queried processor status", typeof(Dictionary<Guid, ItemProcessorStatusModel>))]
        public async Task<IHttpActionResult> ItemProcessorStatus([FromBody] Guid[] processors, CancellationToken cancellationToken)
        {
            // The processor ids come in as a JSON array in a POST body instead of in the URL.
            var status = await _mediator.Send(new GetItemProcessorStatusRequest(processors), cancellationToken);
            return Ok(status);
        }

        [HttpGet, Route("queue/{queueId}/processors")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully listed processors for page", typeof(GetQueueProcessorsResponse))]
        public async Task<IHttpActionResult> QueueProcessors(Guid queueId, [FromUri] GetQueueProcessorsRequestParameters query)
        {
            // The query-string parameters are set on the request through an initializer, not
            // through its constructor.
            var processors = await _mediator.Send(new GetQueueProcessorsRequest(queueId) { Query = query });
            return Ok(processors);
        }


        [HttpGet, Route("items/{itemId}/history")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully retrieved hsitory for the item", typeof(GetItemHistoryResponse))]
        public async Task<IHttpActionResult> GetItemHistory(Guid itemId, CancellationToken cancellationToken)
        {
            // itemId is bound as a Guid from the route.
            var result = await _mediator.Send(new GetItemHistoryRequest(itemId), cancellationToken);
            return Ok(result);
        }

        [HttpPut]
        [Route("items/{itemId}/enqueue")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully forced a dequeued item back to the queue")]
        public async Task<IHttpActionResult> EnqueueItem(Guid itemId, CancellationToken cancellationToken)
        {
            // The handler's result is returned with 200.
            var result = await _mediator.Send(new EnqueueItemRequest(itemId), cancellationToken);

            return Ok(result);
        }

        [HttpPost]
        [Route("items/{itemId}/merge")]
        [SwaggerResponse(HttpStatusCode.OK, "Successfully merged items")]
        public async Task<IHttpActionResult> MergeItems(Guid itemId, [FromBody] MergeItemsPayload payload, CancellationToken cancellationToken)
        {
            // The item in the route and the body payload go to the merge handler together, and the
            // response is an empty 200.
            await _mediator.Send(new MergeItems(itemId, payload), cancellationToken);
            return Ok();
        }
    }
}
