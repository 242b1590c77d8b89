/*
 * Splits a PDF item at a page number and returns the URL of the item's detail page. The handler
 * loads the item with its queue and file, checks view permission on the queue and rejects files
 * whose extension does not map to the PDF MIME type. It then finds the first indexing page that
 * serves the item's queue type and requires it to list a "split" action. Next it asks the split
 * service for one target carrying the new name and either the stored file's metadata or an empty
 * set, as the current user. Finally it builds a link to the RIA Detail action for the original
 * item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Mvc;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing.ReadModel;
using PriraTor.WebApps.Indexing.Services;
using PriraTor.WebApps.Metadata.Values;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Serilog;

namespace WelroMex.MVC.Pages.Indexing.Requests.Handlers
{
    public class SplitDocumentRequestHandler : IRequestHandler<SplitDocumentRequest, string>
    {
        private readonly UrlHelper _urlHelper;
        private readonly IndexingReadContext _readModel;
        private readonly IPageManagementService _pageManagement;
        private readonly IPrincipal _user;
        private readonly IPermissionsService _authz;
        private readonly ISplitService _splitService;
        private readonly IFileStorageRepository _fileRepository;

        private readonly ILogger _logger = Log.ForContext<SplitDocumentRequestHandler>();

        public SplitDocumentRequestHandler(IndexingReadContext readModel, IPageManagementService pageManagement,
            UrlHelper urlHelper, IPrincipal user, IPermissionsService authz,
            ISplitService splitService, IFileStorageRepository fileRepository)
        {
            _readModel = readModel;
            _pageManagement = pageManagement;
            _urlHelper = urlHelper;
            _user = user;
            _authz = authz;
            _splitService = splitService;
            _fileRepository = fileRepository;
        }

        public async Task<string> Handle(SplitDocumentRequest request, CancellationToken cancellationToken)
        {
            // Loads Queue and File with the item because guard and the extension check read them.
            // An unknown id yields null, and guard then throws when reading the queue.
            var itemDto = await _readModel.Items.Include(i => i.Queue)
                                                .Include(dto => dto.File)
                                                .FirstOrDefaultAsync(i => i.Id == request.ItemId, cancellationToken);
            
            guard(itemDto);

            // The type comes from the file name's extension alone, for example "report.pdf" gives
            // ".pdf". The content is not inspected.
            var extension = Path.GetExtension(itemDto.File.Name);
            var mimeType = MimeTypeMap.List.MimeTypeMap.GetMimeType(extension);

            // Only the first MIME type returned for the extension is compared.
            if (mimeType.FirstOrDefault() != "application/pdf")
            {
                Exception exception = new Exception("Can only split PDF items");
                _logger.Error(exception, "Failed to split document: {0}", itemDto.Id);
                throw exception;
            }

            // First throws if no indexing page serves the item's queue type. When several do, the
            // first in GetPages order decides both the split check and the returned URL.
            var page = (from p in _pageManagement.GetPages().OfType<IIndexingPage>()
                where p.QueueTypes.Any(t => t.Id == itemDto.Queue.TypeId)
                select p).First();

            // The page must list an action with id "split", so an empty action list also rejects
            // the request.
            if (page.Actions.All(a => a.Id != "split"))
            {
                Exception exception = new Exception("Split not enabled");
                _logger.Error(exception, "Failed to split document: {0}", itemDto.Id);
                throw exception;
            }
            
            // When CopyMetadata is true, metadata is read from the stored file record; when false,
            // the empty collection is used.
            var metadata = request.CopyMetadata ? _fileRepository.Get(itemDto.File.Id)
                .Metadata : MetadataCollection.Empty;
            
            // Sends one target that uses the request's page number as Index, along with the new
            // name and the chosen metadata. The user's identity name is passed as the actor.
            await _splitService.Split(request.ItemId, new SplitTargets(new[]
            {
                new SplitTarget()
                {
                    Index = request.PageNumber,
                    Metadata = metadata,
                    Name = request.NewDocumentName
                }
            }), _user.Identity.Name);

            // Points to the original item's detail view under the page found above and the item's
            // queue, carries the filter through, and writes the item id in "D" format.
            return _urlHelper.Action("Detail", "RIA", new
            {
                pageId = page.Id,
                queueId = itemDto.Queue.Id,
                itemId = itemDto.Id.ToString("D"),
                filter = request.Filter
            });
        }

        /// <summary>
        /// Denial here throws InvalidOperationException rather than an HTTP 403.
        /// </summary>
        private void guard(ItemDto itemDto)
        {
            if(_authz.Authorize(_user, IndexingResource.ForQueue(itemDto.Queue.Id), "http://webapps.prirator.com/authorization/operations/indexing/queue#view"))
                return;
            
            throw new InvalidOperationException("Item cannot be split");
        }

    }
}
