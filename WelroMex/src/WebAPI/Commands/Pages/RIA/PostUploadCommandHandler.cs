/*
 * Registers a new upload for an indexing page. Handle resolves the page, checks that the current
 * user may view it, settles which queue the upload goes to, creates a queue upload entry and
 * answers that entry's Id. The page lookup has to come first, because both the permission check
 * and the default-queue lookup are keyed by the page's Id. The injected user is used for the
 * permission check, the default-queue query and the log messages.
 */
using System;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.Indexing.Services;
using WelroMex.New_Business.Services;
using WelroMex.WebAPI.Models.Pages.RIA.Response;
using Serilog;

namespace WelroMex.WebAPI.Commands.Pages.RIA {
  class PostUploadCommandHandler : IRequestHandler<PostCreateUploadCommand, PostCreateUploadResponseModel> {
    readonly IQueueUploadService _uploadQueueService;
    readonly IPageManagementService _pageManagement;
    readonly IQueueService _queueService;
    readonly ILogger _logger;
    readonly IPrincipal _user;
    readonly IPermissionsService _authz;

    public PostUploadCommandHandler(
      IQueueUploadService uploadQueueService,
      IPageManagementService pageManagement,
      IQueueService queueService,
      ILogger logger,
      IPrincipal user,
      IPermissionsService authz
    ) {
      _uploadQueueService = uploadQueueService;
      _pageManagement = pageManagement;
      _queueService = queueService;
      _logger = logger;
      _user = user;
      _authz = authz;
    }

    /// <summary>
    /// A missing page throws AppPageNotFoundException from GetRia before any permission check. A
    /// denied View permission throws UnauthorizedAccessException before any queue is looked up or
    /// any entry is created.
    /// </summary>
    public async Task<PostCreateUploadResponseModel> Handle(PostCreateUploadCommand message, CancellationToken cancellationToken) {
      _logger.Debug("Getting indexing page {PageId}", message.Request.PageId);
      var indexingPage = GetRia(message.Request.PageId);
      _logger.Verbose("Got indexing page {indexingPage}", indexingPage);
      if (!_authz.Authorize(_user, IndexingResource.ForPage(indexingPage.Id), IndexingOperations.Page.View))
        throw new UnauthorizedAccessException();

      string queueId;
      // A null, empty or all-whitespace QueueId, such as "  ", falls back to the page's default
      // queue for this user. Any other value is used as given and is not checked here.
      if (string.IsNullOrWhiteSpace(message.Request.QueueId)) {
        _logger.Information("Queue ID not provided. Getting default queue for user {Name}", _user.Identity.Name);
        queueId = await GetDefaultQueue(indexingPage, cancellationToken);
      }
      else {
        queueId = message.Request.QueueId;
      }

      var uploadId = CreateCachedItem(message.Request.Filename, indexingPage, queueId);
      return CreateItemModel(uploadId);
    }

    async Task<string> GetDefaultQueue(IIndexingPage indexingPage, CancellationToken cancellationToken) {
      // The ?. turns a null default queue into a null string, which Handle then passes on as the
      // queue ID.
      return (await _queueService.GetDefaultQueueForPage(indexingPage.Id, cancellationToken, _user))?.ToString();
    }

    IIndexingPage GetRia(string pageId) {
      return _pageManagement.GetPage<IIndexingPage>(pageId)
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
