/*
 * Looks up an indexing item by id, checks that the current user may view its queue, and copies one
 * stored part of the item's file into a new temporary file. The query's constructor parses the
 * incoming string ids. The handler first loads the item together with its file and queue, then
 * authorizes, then fetches the file record. It then streams the subject, an attachment or an
 * artefact, chosen by FileId, into the temporary file. It returns that file with a MIME type taken
 * from the part's name.
 */
using System;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using WelroMex._Helpers;
using WelroMex._Helpers.Filesystem;

using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;

using PriraTor.WebApps.FileManagement;

using PriraTor.WebApps.Indexing.ReadModel;


using MediatR;
using FluentValidation;

using LanguageLibrary;

using Microsoft.AspNet.Identity;
using Microsoft.EntityFrameworkCore;
using Serilog;


namespace WelroMex.WebAPI.Commands.Page.RIA
{
    public class GetIndexItemFileQuery : IRequest<IGetIndexItemResponse>
    {
        public string PageId { get; }
        public Guid QueueId { get; }
        public Guid ItemId { get; }
        public Guid? FileId { get; }

        /// <summary>
        /// Guid.Parse throws FormatException for a malformed queueId or itemId, while a fileId that
        /// does not parse only leaves FileId null, so fileId is the one optional id.
        /// </summary>
        public GetIndexItemFileQuery(string pageId, string queueId, string itemId, string fileId)
        {
            PageId = pageId;
            QueueId = Guid.Parse(queueId);
            FileId = Guid.TryParse(fileId, out var f) ? f : (Guid?)null;
            ItemId = Guid.Parse(itemId);
        }
    }

    class GetIndexItemFileQueryHandler : IRequestHandler<GetIndexItemFileQuery, IGetIndexItemResponse>
    {
        private readonly ITemporaryFileFactory _temporaryFileFactory;
        private readonly IFileStorageRepository _fileRepository;
        private readonly IndexingReadContext _readModel;
        private readonly IFileStorageService _fileService;
        private readonly IPermissionsService _authz;
        private readonly IPrincipal _user;

        private readonly Serilog.ILogger _logger = Serilog.Log.Logger;
        /// <summary>
        /// Holds the result: setters are internal, so only code in this assembly fills them.
        /// </summary>
        private class GetIndexItemResponse : IGetIndexItemResponse
        {
            public ITemporaryFile Data { get; internal set; }
            public string Mime { get; internal set; }
        }

        public GetIndexItemFileQueryHandler(ITemporaryFileFactory temporaryFileFactory, 
            IFileStorageRepository fileRepository, IndexingReadContext readModel,
            IFileStorageService fileService, IPermissionsService authz, IPrincipal user)
        {
            _temporaryFileFactory = temporaryFileFactory;
            _fileRepository = fileRepository;
            _readModel = readModel;
            _fileService = fileService;
            _authz = authz;
            _user = user;
        }

        public async Task<IGetIndexItemResponse> Handle(GetIndexItemFileQuery message, CancellationToken cancellationToken)
        {
            _logger.Debug("Locating file {@message}", message);
            // Include loads File and Queue together with the item, because the authorization check
            // and the file lookup read both right after.
            var item = await _readModel.Items
                .Include(dto => dto.File)
                .Include(dto => dto.Queue)
                .FirstOrDefaultAsync(i => i.Id == message.ItemId, cancellationToken);

            // A missing item, an item without a file, and a user lacking View on the item's queue
            // all end in the same 404.
            if (item?.File == null || !_authz.Authorize(_user, IndexingResource.ForQueue(item.Queue.Id), IndexingOperations.Queue.View))
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            var file = _fileRepository.Get(item.File.Id);

            // Checked before the temporary file is created, so a cancelled request does not create
            // one.
            cancellationToken.ThrowIfCancellationRequested();
            var temp = _temporaryFileFactory.Create();
            _logger.Debug("Copying found file to {temp}", temp);

            string fileName = null;
            // The writer is disposed when this block ends, after the response object is built, so
            // the copied content is closed off before the caller reads the temporary file.
            using (var writer = temp.Open())
            {
                // The file's own id selects the subject content; otherwise attachments and then
                // artefacts are searched for FileId.
                if (file.Id == message.FileId)
                {
                    await _fileService.ReadSubject(file.Id, writer, cancellationToken);
                    fileName = file.Subject.Name;
                }
                else if (file.Attachments.SingleOrDefault(a => a.Info.Id == message.FileId.ToString()) is {} attachment)
                {
                    await _fileService.ReadAttachment(file.Id, new Guid(attachment.Info.Id), writer, cancellationToken);
                    fileName = attachment.Info.Name;
                }
                else if (file.Artefacts.SingleOrDefault(a => a.Info.Id == message.FileId.ToString()) is {} artefact)
                {
                    await _fileService.ReadArtefact(file.Id, Guid.Parse(artefact.Info.Id), writer, cancellationToken);
                    fileName = artefact.Info.Name;
                }
                else
                {
                    // FileId matched none of the subject, the attachments or the artefacts.
                    throw new HttpResponseException(HttpStatusCode.NotFound);
                }

                // The MIME type comes from the name's extension, so a part named "scan.pdf" gives
                // "application/pdf".
                return new GetIndexItemResponse
                {
                    Data = temp,
                    Mime = System.Web.MimeMapping.GetMimeMapping(fileName)
                };
            }
        }
    }
}
