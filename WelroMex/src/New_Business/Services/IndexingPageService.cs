/*
 * Serves an indexing page's pending directory source as a set of named queues of files. Each
 * method that takes a page first requires its PendingSource to be exactly a DirectoryFileSource.
 * It then resolves that source to a root container and treats the root's child containers as
 * queues. GetQueues lists those queues, and GetFilesInQueue wraps one queue's files as index items
 * through the factory. SearchFilesInQueue builds on GetFilesInQueue and filters its items in
 * memory. AddFileToQueue writes an uploaded stream into a queue, can create the queue, and renames
 * the file on a name clash. GetDefaultQueue derives a queue name from the user's identity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using PriraTor.WebApps.Core.Metadata;
using PriraTor.WebApps.FileSource;
using PriraTor.WebApps.FileSource.Directory;
using WelroMex.New_Business.Metadata.Values;
using WelroMex.New_Core.Interfaces;
using WelroMex.New_Core.Interfaces.Services;
using WelroMex.New_Core.Interfaces.Types;
using WelroMex.New_Core.Mediator;
using Microsoft.AspNet.Identity;

namespace WelroMex.New_Business.Services
{
    [Metered]
    public class IndexingPageService : IIndexingPageService
    {
        private readonly Serilog.ILogger _logger;
        private readonly IIndexingItemFactory _indexingItemFactory;
        private readonly IFileSourceService _sourceService;

        public IndexingPageService(
            Serilog.ILogger logger,
            IIndexingItemFactory indexingItemFactory,
            IFileSourceService sourceService
        )
        {
            _logger = logger;
            _indexingItemFactory = indexingItemFactory;
            _sourceService = sourceService;
        }

        public IQueryable<IIndexingItem> GetFilesInQueue(IIndexingPage indexPage, string queueId)
        {
            _logger.Information("Getting files in queue {QueueId}", queueId);

            _logger.Debug("Getting type of file source for page {Id}", indexPage.Id);
            var sourceType = indexPage.PendingSource.GetType();
            _logger.Verbose("Page type matched as {Type}", sourceType.FullName);

            _logger.Verbose("Asserting locator is of Directory Type");

            // This compares exact runtime types, so a subclass of DirectoryFileSource is rejected
            // as well.
            if (sourceType != typeof(DirectoryFileSource))
            {
                _logger.Warning("NOT IMPLEMENTED Only Directory type is available at this time");
                throw new NotImplementedException();
            }

            _logger.Verbose("Initiating source service");

            _logger.Debug("Loading pending structure from matched source");
            // resolve the directory based on path given
            IContainer container = _sourceService.ResolveStructure(indexPage.PendingSource as DirectoryFileSource);
            _logger.Verbose("Loaded structure {Structure}", container);
            
            _logger.Debug("Loading queue ({QueueId}) container from structure", queueId);
            // The queue is the first child whose name matches queueId ignoring case under the
            // current culture. A matching child that is not a container becomes null through the
            // as cast.
            IContainer queueContainer = _sourceService
                .GetContainerChildren(container, null)
                .FirstOrDefault(c => string.Equals(c.Name, queueId, StringComparison.CurrentCultureIgnoreCase)) as IContainer;

            if (queueContainer == null)
            {
                _logger.Warning("Failed to load queue container for pending source for page {Id}", indexPage.Id);
                // A missing queue yields an empty result here, whereas AddFileToQueue throws
                // unless it may create the queue.
                return Enumerable.Empty<IIndexingItem>().AsQueryable();
            }

            _logger.Debug("Converting found files to proxy types");
            _logger.Verbose("Ignoring xml, due to XML metadata");

            // OfType keeps only files, so nested containers inside the queue are dropped. Each
            // file is wrapped with the page's MetadataSettings, which are used only when an item's
            // Metadata is read.
            var items = _sourceService
                .GetContainerChildren(queueContainer, new[] { "xml" })
                .OfType<IFile>()
                .Select(f => _indexingItemFactory.Create(f, indexPage.MetadataSettings))
                .AsQueryable();

            _logger.Debug("Successfully proxied files");

            return items;
        }

        /// <inheritdoc />
        public async Task<String> AddFileToQueue(
            IIndexingPage page,
            String filename,
            String queueId,
            System.IO.Stream input,
            Boolean createQueue = false,
            IMetadataCollection collection = null)
        {
            _logger.Information(
                "Adding file {filename} to queue {page.Id}:{queueId}",
                filename,
                page,
                queueId);

            _logger.Debug(
                "Getting type of file source for page {Id}",
                page.Id);

            var sourceType = page.PendingSource.GetType();

            _logger.Verbose(
                "Page type matched as {Type}",
                sourceType.FullName);

            _logger.Verbose("Asserting locator is of Directory Type");
            if (sourceType != typeof(DirectoryFileSource))
            {
                _logger.Warning("NOT IMPLEMENTED Only Directory type is available at this time");
                throw new NotImplementedException();
            }

            _logger.Verbose("Initiating source service");

            _logger.Debug("Loading pending structure from matched source");
            // resolve the directory based on path given
            IContainer container = _sourceService.ResolveStructure(page.PendingSource as DirectoryFileSource);
            _logger.Verbose("Loaded structure {Structure}", container);

            _logger.Debug(
                "Loading queue ({QueueId}) container from structure",
                queueId);
            // Unlike GetFilesInQueue, this match is case-sensitive, so a queue named "Inbox" is
            // not found for "inbox" and may be created as a second queue.
            var queueContainer = _sourceService
                .GetContainerChildren(container, null)
                .FirstOrDefault(c => c.Name == queueId) as IContainer;

            if (queueContainer == null)
            {
                // When createQueue is set, a missing queue is created as a new container named
                // queueId directly under the root.
                if (createQueue)
                {
                    queueContainer = _sourceService.CreateContainer(
                        container,
                        queueId);
                }
                else
                {
                    _logger.Warning(
                        "Failed to load queue container for pending source for page {Id}",
                        page.Id);
                    throw new QueueNotFoundException();
                }
            }

            // check if any other stuff exists using same name
            if (_sourceService.GetContainerChildren(queueContainer, null)
                .Where(entity => entity.Name == filename).ToList().Any())
            {
                _logger.Warning("Filename {filename} already exists. Checking configuraiton on what to do", filename);
                _logger.Debug("[NIE] upload configuration not yet implemented. Default behaviour is to append current time in ticks to file");
                // A clash with any existing child, file or container, adds the current UTC ticks
                // before the extension. For example, "scan.pdf" at 638000000000000000 ticks
                // becomes "scan_638000000000000000.pdf". The new name is not checked again.
                filename =
                    $"{Path.GetFileNameWithoutExtension(filename)}_{DateTime.UtcNow.Ticks}{Path.GetExtension(filename)}";
            }

            // create the file definition
            using (var file = _sourceService.CreateFile(queueContainer, filename))
            {
                file.Data = input;
                // Persist is awaited inside the using block, so the file definition is disposed
                // only after the write has finished.
                await file
                    .Persist();
            }
            
            // The returned name can differ from the requested one after a rename, so callers need
            // this value to find the stored file.
            return filename; // return the filename
        }

        /// <summary>
        /// Chooses a per-user queue name. A claims principal gives the value of its email address
        /// claim, or its user id when that claim is absent.
        /// </summary>
        public String GetDefaultQueue(IIndexingPage indexingPage, System.Security.Principal.IPrincipal user)
        {
            if (user is ClaimsPrincipal claimsPrincipal)
            {
                return claimsPrincipal.Claims
                           .FirstOrDefault(c =>
                               c.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress")?.Value ??
                       claimsPrincipal.Identity.GetUserId();

            }

            // Any other principal gives the identity's user id, or its name when the id is null.
            return user.Identity.GetUserId() ?? user.Identity.Name;
        }
        
        public IQueryable<IIndexingQueue> GetQueues(IIndexingPage indexPage)
        {
            _logger.Information("Getting queues for page {PageId}", indexPage.Id);

            _logger.Debug("Getting type of file source for page {PageId}", indexPage.Id);
            var sourceType = indexPage.PendingSource.GetType();
            _logger.Verbose("Page type matched as {Type}", sourceType.FullName);

            _logger.Verbose("Asserting locator is of Directory Type");

            if (sourceType != typeof(DirectoryFileSource))
            {
                _logger.Warning("NOT IMPLEMENTED Only Directory type is available at this time");
                throw new NotImplementedException();
            }

            _logger.Verbose("Initiating source service");

            _logger.Debug("Loading pending structure from matched source");
            // resolve the directory based on path given
            IContainer container = _sourceService.ResolveStructure(indexPage.PendingSource as DirectoryFileSource);
            _logger.Verbose("Loaded structure {Structure}", container);
            
            _logger.Debug("Loading queues from structure");
            // Only child containers count as queues, so files lying directly in the root are
            // ignored.
            return _sourceService.GetContainerChildren(container, null)
                .OfType<IContainer>()
                .Select(c => ContainerToQueue(c))
                .AsQueryable();
        }

        public IQueryable<IIndexingItem> SearchFilesInQueue(IIndexingPage indexPage, string queueId,
            string searchValue, ISearchableField fieldToSearch)
        {
            // The search reuses GetFilesInQueue, so it has the same source type check and gives an
            // empty result for a missing queue. Matching then runs in memory over every item in
            // the queue.
            List<IIndexingItem> filesFound = new List<IIndexingItem>();
            _logger.Information("Searching files in queue {queueId} for {searchQuery}", queueId, searchValue);
            var items = GetFilesInQueue(indexPage, queueId);
            _logger.Verbose("Attempting to search our collection for matches.");
            foreach (var item in items)
            {
                string metaDataValue = null;

                switch (fieldToSearch)
                {
                    case MetadataSearchableField metaDataField:
                        // The field is matched against the first metadata value with the same Id.
                        // Null metadata or null values leave metaDataValue null, so the item
                        // cannot match.
                        var metaDataItem = item.Metadata?.Values?.FirstOrDefault(s => s.Id == metaDataField.Identifier);
                        switch (metaDataItem)
                        {
                            case null:
                                break;
                            case SingleMetadataItem singleMetadataItem:
                                metaDataValue = singleMetadataItem.Value;
                                break;
                            case MultipleMetadataItem multipleMetadataItem:
                                // Multiple values are joined with semicolons. For example,
                                // ["red","blue"] becomes "red;blue", so a search for "d;b" matches
                                // that item.
                                metaDataValue = String.Join(";", multipleMetadataItem.Values);
                                break;
                            // Grid items and any other item type leave the value null, so they
                            // never match.
                            case GridMetadataItem _:
                                break;
                            default:
                                break;
                        }
                        
                        break;
                    case FileSearchableField fileField:
                        // Only the "FileName" and "FileDateCreated" identifiers give a value. Any
                        // other file field matches nothing.
                        switch (fileField.Identifier)
                        {
                            case "FileName":
                                metaDataValue = item.Name;
                                break;
                            case "FileDateCreated":
                                // The date is formatted with the current culture's default format,
                                // so date searches must use that textual form.
                                metaDataValue = item.Created.ToString();
                                break;
                        }

                        break;
                    default:
                        break;
                }

                // This is a case-insensitive substring test. A null searchValue matches nothing,
                // while an empty string matches every item that has a non-null value.
                if (metaDataValue != null && searchValue != null &&
                    metaDataValue.ToLower().Contains(searchValue.ToLower()))
                {
                    filesFound.Add(item);
                }
            }
            _logger.Debug("Sucessfully completed the search.");
            return filesFound.AsQueryable();
        }

        /// <summary>
        /// Uses the folder name as both Id and Name, which fits the name-based lookups in the
        /// methods above.
        /// </summary>
        private IIndexingQueue ContainerToQueue(IContainer container)
        {
            if (container == null) throw new ArgumentNullException(nameof(container));

            return new IndexingQueue
            {
                Id = container.Name,
                Name = container.Name
            };
        }
    }

    /// <summary>
    /// Thrown by AddFileToQueue when the queue container is missing and createQueue is false.
    /// </summary>
    public class QueueNotFoundException : Exception
    {
        public QueueNotFoundException() { }
    }
}
