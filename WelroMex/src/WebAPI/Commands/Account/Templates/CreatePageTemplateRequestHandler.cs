/*
 * Creates a form template for a page on behalf of the caller. The handler looks up the page by its
 * URL name through the page service and casts it to IDFAPage. It then asks the template service to
 * create the template, passing the current identity name as owner, and returns the page id and the
 * new template id as a string. PageExtensions supplies the lookup shared with that first step.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Forms;
using PriraTor.WebApps.Forms.Templates;
using WelroMex.New_Business.Services;
using WelroMex.WebAPI.Models.Account.Templates;
using MediatR;
using Serilog;

namespace WelroMex.WebAPI.Commands.Account.Templates {
  public class CreatePageTemplateRequestHandler : IRequestHandler<CreatePageTemplateRequestModel, CreatePageTemplateResponseModel> {
    readonly ILogger _logger;
    readonly IPrincipal _user;
    readonly ITemplateService _templates;
    readonly WelroMex.Pages.IPageService _pageService;

    public CreatePageTemplateRequestHandler(ILogger logger, IPrincipal user, ITemplateService templates, WelroMex.Pages.IPageService pageService) {
      _logger = logger;
      _user = user;
      _templates = templates;
      _pageService = pageService;
    }

    public async Task<CreatePageTemplateResponseModel> Handle(CreatePageTemplateRequestModel message, CancellationToken cancellationToken) {
      _logger.Debug("Request to create template {Name} on {PageId}", message.Name, message.PageId);
      // GetPage returns null both when no page matches and when the match is not an IDFAPage, so
      // either case ends in AppPageNotFoundException.
      var page = _pageService.GetPages().GetPage<IDFAPage>(message.PageId)
                 ?? throw new AppPageNotFoundException(message.PageId);
      var id = await _templates.Create(page.Id, message.Name, _user.Identity.Name, cancellationToken);

      return new CreatePageTemplateResponseModel {
        PageId = page.Id,
        Id = id.ToString()
      };
    }
  }

  static class PageExtensions {
    /// <summary>
    /// Matches on UrlName, not Id, and takes the first match; the `as` cast yields null when that
    /// page is not a TPage.
    /// </summary>
    public static TPage GetPage<TPage>(this IEnumerable<IAppPage> pages, string pageId) where TPage : class, IAppPage {
      return pages.FirstOrDefault(page => page.UrlName == pageId) as TPage;
    }
  }
}
