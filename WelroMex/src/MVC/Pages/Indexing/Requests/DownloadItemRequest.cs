/*
 * Turns an item id into a readable stream of the item's file plus the file's name. The handler
 * looks the item up through MediatR, checks view permission on its queue, loads the file from
 * storage and confirms the file's subject exists. A missing item, file or subject raises a 404
 * HttpException, and a denied permission raises a 403. The subject content is copied to a temp
 * file, and a delete-on-close stream over that file is returned, so disposing the stream removes
 * the file.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.Bundle;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing.Queries;
using MediatR;
using Serilog;

namespace WelroMex.MVC.Pages.Indexing.Requests
{
    public class DownloadItemRequest : IRequest<DownloadItemResponse>
    {
        public Guid ItemId { get; }

        public DownloadItemRequest(Guid itemId)
        {
            ItemId = itemId;
        }
    }

    public class DownloadItemResponse
    {
        public Stream Stream { get; internal set; }
        public string Name { get; internal set; }
    }
}

namespace WelroMex.MVC.Pages.Indexing.Requests.Handlers
{
    public class DownloadItemRequestHandler : IRequestHandler<DownloadItemRequest, DownloadItemResponse>
    {
        private readonly IMediator _mediator;
        private readonly IPermissionsService _authz;
        private readonly System.Security.Principal.IPrincipal _user;
        private readonly IFileStorageRepository _fileService;
        private readonly System.IO.Abstractions.IFileSystem _fileSystem;
        
        private readonly ILogger _logger = Log.ForContext<DownloadItemRequestHandler>();

        public DownloadItemRequestHandler(IMediator mediator, IPermissionsService authz, System.Security.Principal.IPrincipal user, IFileStorageRepository fileService, System.IO.Abstractions.IFileSystem fileSystem)
        {
            _mediator = mediator;
            _authz = authz;
            _user = user;
            _fileService = fileService;
            _fileSystem = fileSystem;
        }

        public async Task<DownloadItemResponse> Handle(DownloadItemRequest request, CancellationToken cancellationToken)
        {
            var item = await _mediator.Send(new ItemQuery(request.ItemId), cancellationToken);
            if (item == null)
            {
                _logger.Warning("Item {debug} was not found", request.ItemId);
                throw notFound();
            }

            // Runs before the file lookup, so a user without access gets 403 whether or not the
            // file exists.
            guard(item);
            
            var file = _fileService.Get(item.FileId);

            if (file == null)
            {
                _logger.Debug("File {fileId} was not found", item.FileId);
                throw notFound();
            }

            // A file record can exist while its subject does not. This check turns that case into
            // a 404 before getTempStream would call Open.
            if (!hasSubject(file))
            {
                _logger.Debug("File {fileId} has no subject to download", file.Id);
                throw notFound();
            }

            _logger.Debug("File successfully found. Returning payload");

            return new DownloadItemResponse
            {
                Name = file.Subject?.Name,
                Stream = await getTempStream(file)
            };
        }

        /// <summary>
        /// Copies the subject into a new temp file, then reopens that file read-only with
        /// DeleteOnClose, so the file is deleted once the caller disposes the returned stream.
        /// </summary>
        private async Task<Stream> getTempStream(PriraTor.WebApps.FileManagement.IFile file)
        {
            // GetTempFileName creates the file empty, so opening it with Truncate on the next step
            // is valid, because Truncate requires an existing file.
            var tempFile = _fileSystem.Path.GetTempFileName();
            _logger.Debug("Created temp file {path}", tempFile);

            // Both streams are closed when the using block ends, which releases the write handle
            // before the file is reopened below.
            using (var fs = _fileSystem.FileStream.Create(tempFile, FileMode.Truncate))
            using (var subjectFile = file.Subject.Open())
                await subjectFile.CopyToAsync(fs);

            _logger.Debug("Successfully written {fileId} file data to temporary file {path}", file.Id, tempFile);
            _logger.Debug("Returning \"Delete On Close\" file stream for {path}", tempFile);

            // Uses a 4096-byte buffer, and FileShare.Read lets other readers open the file
            // meanwhile.
            return _fileSystem.FileStream.Create(tempFile, FileMode.Open, FileAccess.Read, FileShare.Read, 4096,
                FileOptions.DeleteOnClose);
        }

        private bool hasSubject(PriraTor.WebApps.FileManagement.IFile file)
        {
            return file.Subject != null && file.Subject.Exists;
        }

        /// <summary>
        /// Checks view permission on the item's queue and throws 403 on denial. Access is logged as
        /// granted only after that check passes.
        /// </summary>
        private void guard(IItem item)
        {
            if (!_authz.Authorize(_user, IndexingResource.ForQueue(item.Queue.Id), "http://webapps.prirator.com/authorization/operations/indexing/queue#view"))
            {
                _logger.Debug("Access to queue {queueId} is denied", item.Queue.Id);
                throw accessDenied();
            }

            _logger.Debug("Access to item {itemId} is granted", item.Id);
        }

        /// <summary>
        /// Returns the exception instead of throwing it, so each call site reads as throw
        /// notFound(). All three not-found cases share the message "File not found".
        /// </summary>
        private static Exception notFound()
        {
            return new HttpException(404, "File not found");
        }

        private static Exception accessDenied()
        {
            return new HttpException(403, "Access to file is denied");
        }
    }
}
