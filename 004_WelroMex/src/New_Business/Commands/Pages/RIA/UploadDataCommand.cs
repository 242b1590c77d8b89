using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using MediatR;
using WelroMex.WebAPI.Commands.Pages.RIA;
using WelroMex.New_Core.Interfaces.Factories.Proxies;
using WelroMex.New_Core.Interfaces.Services;
using WelroMex.New_Business.Services;
using WelroMex.Interfaces.Services;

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
        public UploadDataCommandValidator()
        {
        }
    }
        
    // ReSharper disable once UnusedMember.Global
    public class PostUploadDataCommandHandler : IRequestHandler<PostUploadDataCommand, UploadDataResponse>
    {
        private readonly IQueueUploadService _uploadQueueService;
        private readonly IPageService _pageService;
        private readonly IIndexingPageProxyFactory _indexingPageProxy;
        private readonly IIndexingPageService _indexingPageService;

        public PostUploadDataCommandHandler(IQueueUploadService uploadQueueService, IPageService pageService, IIndexingPageProxyFactory indexingPageProxy, IIndexingPageService indexingPageService)
        {
            _uploadQueueService = uploadQueueService;
            _pageService = pageService;
            _indexingPageProxy = indexingPageProxy;
            _indexingPageService = indexingPageService;
        }

        public async Task<UploadDataResponse> Handle(PostUploadDataCommand message, CancellationToken cancellationToken)
        {
            var upload = GetUpload(message);

            await AddItemToQueue(upload, message.Stream);

            RemoveUploadFromCache(upload);

            return new UploadDataResponse
            {
                Accepted = true
            };
        }

        private void RemoveUploadFromCache(IQueueUploadEntry upload)
        {
            _uploadQueueService.Remove(upload);
        }

        private async Task AddItemToQueue(IQueueUploadEntry upload, Stream stream)
        {
            var page = _pageService.GetPages().FirstOrDefault(appPage => appPage.UrlName == upload.PageId) ?? throw new AppPageNotFoundException(upload.PageId);

            var indexingPage = _indexingPageProxy.Create(page);

            await _indexingPageService.AddFileToQueue(indexingPage, upload.Name, upload.QueueId, stream, true, null);
        }

        private IQueueUploadEntry GetUpload(PostUploadDataCommand message)
        {
            return _uploadQueueService.Get(message.UploadId) ?? throw new System.NullReferenceException();
        }
    }
}
