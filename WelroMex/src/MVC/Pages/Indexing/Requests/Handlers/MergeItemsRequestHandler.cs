/*
 * Combines the PDF files behind several indexing items into one new PDF file and creates a new
 * queued item for it. The master item named by SourceItemId supplies the new file's name, metadata
 * and queue. Each id in ItemIds whose file extension maps to application/pdf is opened, and the
 * files are concatenated in request order with PdfFileEditor. The file store is committed before
 * the new item is added and the event repository's unit of work is committed, and the ids actually
 * merged are returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Aspose.Pdf.Facades;
using PriraTor.WebApps.Common.Domain;
using PriraTor.WebApps.Common.Infrastructure.EventStore;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing.Domain.Item;
using PriraTor.WebApps.Indexing.ReadModel;
using PriraTor.WebApps.Metadata;
using MediatR;
using Serilog;

namespace WelroMex.MVC.Pages.Indexing.Requests.Handlers
{
    using System.Web.Mvc;
    using PriraTor.WebApps.Administration.Pages;

    internal class MergeItemsRequestHandler : IRequestHandler<MergeItemsRequest, List<Guid>>
    {
        private readonly UrlHelper _urlHelper;
        private readonly IFileStorageRepository _fileRepository;
        private readonly IRepository<IDomainEvent> _repository;
        private readonly IReadProjector _readProjector;
        private readonly IMediator _mediator;
        private readonly ILogger _logger = Log.ForContext<MergeItemsRequestHandler>();
        private readonly IndexingReadContext _readModel;
        private readonly IPageManagementService _pageManagement;

        public MergeItemsRequestHandler(IFileStorageRepository fileRepository, IRepository<IDomainEvent> repository, 
            IReadProjector readProjector, IMediator mediator, IndexingReadContext readModel, 
            IPageManagementService pageManagement, UrlHelper urlHelper)
        {
            _repository = repository;
            _readProjector = readProjector;
            _urlHelper = urlHelper;
            _readModel = readModel;
            _pageManagement = pageManagement;
            _mediator = mediator;
            _fileRepository = fileRepository;
        }

        public async Task<List<Guid>> Handle(MergeItemsRequest request, CancellationToken cancellationToken)
        {
            // Only ids whose files passed the PDF check are added here, so the returned list tells
            // the caller which requested items were skipped.
            List<Guid> mergedItems = new List<Guid>();
            PdfFileEditor pdfEditor = new PdfFileEditor();
            var masterItem = _repository.Get<Item>(request.SourceItemId);
            var masterFile = _fileRepository.Get(masterItem.FileId);
            var newFile = _fileRepository.Create();
            // The new file takes the master file's name, not a name derived from the merged items.
            await newFile.Subject.Create(masterFile.Subject.Name);
            // Opened source streams are gathered here so the finally block disposes every one,
            // even when a later Get, Open or Concatenate throws.
            List<Stream> sourceStreams = new List<Stream>();
            try
            {
            foreach (var itemToMergeId in request.ItemIds)
            {
                var itemToMerge = _repository.Get<Item>(itemToMergeId);
                var fileToMerge = _fileRepository.Get(itemToMerge.FileId);
                // Only the first MIME type mapped from the extension is compared, so items with
                // any other extension are passed over without an error.
                if (MimeTypeMap.List.MimeTypeMap.GetMimeType(Path.GetExtension(fileToMerge.Subject?.Name)).FirstOrDefault() == "application/pdf")
                {
                    // Each merged file's metadata is replaced by a deep copy of the master file's
                    // metadata and then merged again with the master's own collection.
                    fileToMerge.Metadata = getExistingMetadata(masterItem.FileId);
                    fileToMerge.Metadata.Merge(masterFile.Metadata);
                    sourceStreams.Add(fileToMerge.Subject.Open());
                    mergedItems.Add(itemToMergeId);
                }
            }

            using (var destinationStream = newFile.Subject.Open())
            {
                // Pages land in the order the streams were added, which is the order of ItemIds.
                pdfEditor.Concatenate(sourceStreams.ToArray(), destinationStream);
            }
            }
            finally
            {
                foreach (var sourceStream in sourceStreams)
                {
                    sourceStream.Dispose();
                }
            }
            
            // Starting from a clone gives the new file its own collection instead of a reference
            // to the master file's.
            newFile.Metadata = getExistingMetadata(masterItem.FileId);
            newFile.Metadata.Merge(masterFile.Metadata);
            // The file store is committed first so the new file exists before an item pointing at
            // newFile.Id is created and committed.
            await _fileRepository.Commit();
            // The new item goes into the master item's queue and is attributed to the requesting
            // user's name.
            var newItem = Item.Create(masterItem.QueueId, newFile.Id, request.User.Identity.Name);
            newItem.Enqueue();
            _repository.Add(newItem);
            await _repository.UnitOfWork.Commit(cancellationToken);
            return mergedItems;
        }

        /// <summary>
        /// Returns a deep copy so callers can assign and merge it without changing the stored
        /// file's own metadata collection.
        /// </summary>
        private IMetadataCollection getExistingMetadata(Guid fileId)
        {
            var file = _fileRepository.Get(fileId);
            return file.Metadata.CloneDeep();
        }
    }
}
