/*
 * Accepts the data for a pending upload. The handler looks up the upload entry by id and sends an
 * UploadFile request carrying the entry's file name, page and queue, together with the posted
 * stream and the current user. It then removes the entry and reports the upload as accepted.
 */
using System.IO;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using MediatR;
using WelroMex.API.Pages.Indexing.Models;
using WelroMex.API.Pages.Indexing.Requests;
using WelroMex.WebAPI.Commands.Pages.RIA;

namespace WelroMex.New_Business.Commands.Pages.RIA
{
    public class PostUploadDataCommand : IRequest<UploadDataResponse>
    {
        public string UploadId { get; }

        public Stream Stream { get; }

        public PostUploadDataCommand(string uploadId, Stream stream)
        {
            UploadId = uploadId;
            Stream = stream;
        }
    }

    public class UploadDataResponse
    {
        public bool Accepted { get; internal set; }
    }

    // ReSharper disable once UnusedMember.Global
    public class UploadDataCommandValidator : AbstractValidator<PostUploadDataCommand>
    {
        /// <summary>
        /// Declares no rules, so any command passes this validator.
        /// </summary>
        public UploadDataCommandValidator()
        {
        }
    }
        
    // ReSharper disable once UnusedMember.Global
    public class PostUploadDataCommandHandler : IRequestHandler<PostUploadDataCommand, UploadDataResponse>
    {
        private readonly IQueueUploadService _uploadQueueService;
        private readonly IMediator _mediator;
        private readonly IPrincipal _user;

        public PostUploadDataCommandHandler(IQueueUploadService uploadQueueService, IMediator mediator, IPrincipal user)
        {
            _uploadQueueService = uploadQueueService;
            _mediator = mediator;
            _user = user;
        }

        /// <summary>
        /// An unknown upload id throws before anything is sent. If sending fails, the entry is not
        /// removed, and Accepted is true on every path that returns.
        /// </summary>
        public async Task<UploadDataResponse> Handle(PostUploadDataCommand message, CancellationToken cancellationToken)
        {
            var upload = GetUpload(message);

            await AddItemToQueue(upload, message.Stream, cancellationToken);

            RemoveUploadFromCache(upload);

            return new UploadDataResponse
            {
                Accepted = true
            };
        }

        private void RemoveUploadFromCache(IQueueUploadEntry upload)
        {
            // Because the entry is removed after the file is queued, a later command can no longer
            // find the same upload id.
            _uploadQueueService.Remove(upload);
        }

        private async Task AddItemToQueue(IQueueUploadEntry upload, Stream stream, CancellationToken cancellationToken)
        {
            // The item is made in the queue the upload was created for, as an upload through
            // api/indexing/upload would be.
            var target = new UploadTarget { PageId = upload.PageId, QueueId = upload.QueueId };
            await _mediator.Send(new UploadFile.Request(new PostCreateUploadRequestModel { Filename = upload.Name, Target = target }, stream, _user), cancellationToken);
        }

        private IQueueUploadEntry GetUpload(PostUploadDataCommand message)
        {
            // A missing entry surfaces as NullReferenceException.
            return _uploadQueueService.Get(message.UploadId) ?? throw new global::System.NullReferenceException();
        }
    }
}
