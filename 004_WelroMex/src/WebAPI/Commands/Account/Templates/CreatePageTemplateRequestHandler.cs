using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Core.Metadata;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Forms;
using WelroMex.New_Business.Commands.Artifacts;
using WelroMex.New_Business.Commands.Form.Templates;
using WelroMex.New_Business.Metadata;
using WelroMex.New_Business.Services;
using WelroMex.New_Business.Types.Form.Template;
using WelroMex.WebAPI.Models.Account.Templates;
using MediatR;
using Serilog;

namespace WelroMex.WebAPI.Commands.Account.Templates {
  public class CreatePageTemplateRequestHandler : IRequestHandler<CreatePageTemplateRequestModel, CreatePageTemplateResponseModel> {
    readonly ILogger _logger;
    readonly IPrincipal _user;
    readonly IMediator _mediator;
    readonly MetadataXmlSerializerProxy.Factory _metadataFactory;
    readonly WelroMex.Pages.IPageService _pageService;

    public CreatePageTemplateRequestHandler(ILogger logger, IPrincipal user, MetadataXmlSerializerProxy.Factory metadataFactory, IMediator mediator, WelroMex.Pages.IPageService pageService) {
      _logger = logger;
      _user = user;
      _metadataFactory = metadataFactory;
      _mediator = mediator;
      _pageService = pageService;
    }

    public async Task<CreatePageTemplateResponseModel> Handle(CreatePageTemplateRequestModel message, CancellationToken cancellationToken) {
      _logger.Debug("Request to create template {Name} on {PageId}", message.Name, message.PageId);
      var page = _pageService.GetPages().GetPage<IDFAPage>(message.PageId)
                 ?? throw new AppPageNotFoundException(message.PageId);
      var result = await CreateEmptyTemplate(page, message);

      return new CreatePageTemplateResponseModel {
        PageId = result.PageId,
        Id = result.Id
      };
    }

    async Task<FormTemplate> CreateEmptyTemplate(IDFAPage page, CreatePageTemplateRequestModel message) {
      var template = new FormTemplate {
        PageId = page.Id,
        Name = message.Name,
        User = _user.Identity.Name,
        Metadata = _metadataFactory(CreateMetadataForPage())
      };

      return await _mediator.Send(new SaveFormTemplateCommand(template));
    }

    IMetadataCollection CreateMetadataForPage() {
      var newMetadata = new MetadataCollection(null);
      return newMetadata;
    }
  }

  static class PageExtensions {
    public static TPage GetPage<TPage>(this IEnumerable<IAppPage> pages, string pageId) where TPage : class, IAppPage {
      return pages.FirstOrDefault(page => page.UrlName == pageId) as TPage;
    }
  }
}
