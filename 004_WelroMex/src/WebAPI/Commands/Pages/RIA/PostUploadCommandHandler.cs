using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.Models.Settings.AppPages;
using WelroMex.New_Business.Services;
using WelroMex.New_Core.Interfaces;
using WelroMex.New_Core.Interfaces.Factories.Proxies;
using WelroMex.New_Core.Interfaces.Services;
using WelroMex.WebAPI.Models.Pages.RIA.Response;
using Serilog;

namespace WelroMex.WebAPI.Commands.Pages.RIA {
  class PostUploadCommandHandler : IRequestHandler<PostCreateUploadCommand, PostCreateUploadResponseModel> {
    readonly IQueueUploadService _uploadQueueService;
    readonly Interfaces.Services.IPageService _pageService;
    readonly IIndexingPageProxyFactory _indexProxyFactory;
    readonly IIndexingPageService _indexService;
    readonly ILogger _logger;
    readonly IPrincipal _user;

    public PostUploadCommandHandler(
      IQueueUploadService uploadQueueService,
      Interfaces.Services.IPageService pageService,
      IIndexingPageProxyFactory indexProxyFactory,
      IIndexingPageService indexService,
      ILogger logger,
      IPrincipal user
    ) {
      _uploadQueueService = uploadQueueService;
      _pageService = pageService;
      _indexProxyFactory = indexProxyFactory;
      _indexService = indexService;
      _logger = logger;
      _user = user;
    }

    public Task<PostCreateUploadResponseModel> Handle(PostCreateUploadCommand message, CancellationToken cancellationToken) {
      _logger.Debug("Getting indexing page {PageId}", message.Request.PageId);
      var indexingPage = _indexProxyFactory.Create(GetRia(message.Request.PageId));
      _logger.Verbose("Got indexing page {indexingPage}", indexingPage);

      string queueId;
      if (string.IsNullOrWhiteSpace(message.Request.QueueId)) {
        _logger.Information("Queue ID not provided. Getting default queue for user {Name}", _user.Identity.Name);
        queueId = GetDefaultQueue(indexingPage);
      }
      else {
        queueId = message.Request.QueueId;
      }

      var uploadId = CreateCachedItem(message.Request.Filename, indexingPage, queueId);
      return Task.FromResult(CreateItemModel(uploadId));
    }

    string GetDefaultQueue(IIndexingPage indexingPage) {
      return _indexService.GetDefaultQueue(indexingPage, _user);
    }

    IRIAPage GetRia(string pageId) {
      return _pageService.GetPages().FirstOrDefault(appPage => appPage.UrlName == pageId) as IRIAPage
             ?? throw new AppPageNotFoundException(pageId);
    }

    IQueueUploadEntry CreateCachedItem(string filename, IIndexingPage page, string queueId) {
      return _uploadQueueService.CreateNew(filename, page.Id, queueId);
    }

    PostCreateUploadResponseModel CreateItemModel(IQueueUploadEntry uploadInformation) {
      return new PostCreateUploadResponseModel {
        Id = uploadInformation.Id
      };
    }
  }
}
