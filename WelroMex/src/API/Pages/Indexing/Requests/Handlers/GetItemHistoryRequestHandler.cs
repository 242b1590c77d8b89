/*
 * Returns the decorated event history of one indexing item. The item is fetched through a mediator
 * query, and the current principal must then hold view rights on the item's queue; a missing item
 * and a refused check both end in a NotFound response. The item's stored file is then loaded and
 * handed to the history decorator, whose events form the response.
 */
using System;
using System.Net;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing.Queries;
using PriraTor.WebApps.Metadata.Serialization.Mapping;
using PriraTor.WebApps.Util;
using WelroMex.API.Pages.Indexing.Models;
using MediatR;
using Serilog;
using Log = Serilog.Log;
// ReSharper disable InconsistentNaming

namespace WelroMex.API.Pages.Indexing.Requests.Handlers
{
    public class GetItemHistoryRequestHandler : IRequestHandler<GetItemHistoryRequest, GetItemHistoryResponse>
    {
        /// <summary>
        /// Built once for the class from the indexing list and metadata profiles.
        /// </summary>
        private static readonly IMapper Mapper = createMapper();
        private readonly ILogger _logger = Log.ForContext<GetItemHistoryRequestHandler>();
        private readonly IMediator _mediator;
        private readonly IPermissionsService _authz;
        private readonly IPrincipal _user;
        private readonly IFileStorageRepository _fileRepository;
        private readonly HistoryDecorator _historyDecorator;

        public GetItemHistoryRequestHandler(IMediator mediator, IPermissionsService authz, IPrincipal user,
            IFileStorageRepository fileRepository, HistoryDecorator historyDecorator)
        {
            _mediator = mediator;
            _authz = authz;
            _user = user;
            _fileRepository = fileRepository;
            _historyDecorator = historyDecorator;
        }

        private static IMapper createMapper()
        {
            return new MapperConfiguration(cfg =>
            {
                cfg.AddProfile<IndexingListProfile>();
                cfg.AddProfile<MetadataProfile>();
            }).CreateMapper();
        }

        public async Task<GetItemHistoryResponse> Handle(GetItemHistoryRequest request, CancellationToken cancellationToken)
        {
            var item = await _mediator.Send(new ItemQuery(request.ItemId), cancellationToken);
            // Unknown item ids stop here with 404, before any permission check or file lookup.
            if (item == null)
            {
                _logger.Information("Requested item {itemId} could not be found", request.ItemId);
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            // Runs before the file lookup, so no file is read for a user without rights.
            guard(item);

            var file = _fileRepository.Get(item.FileId);
            // A missing file is only logged; the response is still built with the null file passed
            // to the decorator.
            if (file == null)
            {
                _logger.Error("File {fileId} does not exist for item {itemId}", item.FileId, item.Id);
            }

            // NamespaceFilters is always left null in this response.
            return new GetItemHistoryResponse
            {
                ItemId = item.Id,
                Events = await _historyDecorator.GetDecoratedEvents(file),
                NamespaceFilters = null
            };
        }

        /// <summary>
        /// Requires item.Queue to be set, since rights are checked on the queue id rather than the
        /// item id. On refusal it logs the user id and answers with the same NotFound as a missing
        /// item.
        /// </summary>
        private void guard(IItem item)
        {
            if (_authz.Authorize(_user, IndexingResource.ForQueue(item.Queue.Id),
                "http://webapps.prirator.com/authorization/operations/indexing/queue#view"))
            {
                return;
            }
            _logger.Information("Permission check failed for {itemId} by {userId}. Returning NotFound",
                item.Id, IdentityHelper.GetUserId(_user));
            throw new HttpResponseException(HttpStatusCode.NotFound);
        }
    }
}
