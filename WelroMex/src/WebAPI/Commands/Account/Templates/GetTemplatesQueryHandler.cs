/*
 * Builds one model per page of the IDFAPage kind, pairing its URL name and page name with the
 * templates owned by the current principal. Handle starts a template lookup for each page and
 * awaits them all together. The pages and templates are turned into plain id and name pairs for
 * the response.
 */
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Forms;
using PriraTor.WebApps.Forms.Templates;
using WelroMex.WebAPI.Models.Account.Templates;
using WelroMex.Pages;

namespace WelroMex.WebAPI.Commands.Account.Templates
{
    /// <summary>
    /// Lists the current user's form templates of the forms template store, grouped under every
    /// IDFAPage returned by the page service.
    /// </summary>
    public class GetTemplatesQueryHandler : IRequestHandler<GetTemplatesQuery, PageTemplatesModel[]>
    {
        private readonly IPageService _pageService;
        /// <summary>
        /// Its identity name is compared against each template's User value, so only templates
        /// owned by that name are returned.
        /// </summary>
        private readonly IPrincipal _user;
        private readonly ITemplateService _templates;

        public GetTemplatesQueryHandler(IPageService pageService, IPrincipal user, ITemplateService templates)
        {
            _pageService = pageService;
            _user = user;
            _templates = templates;
        }

        public async Task<PageTemplatesModel[]> Handle(GetTemplatesQuery message, CancellationToken cancellationToken)
        {
            // Task.WhenAll keeps the results in page order. A page with no matching templates
            // still appears, with an empty Templates array.
            return
                await Task.WhenAll(
                _pageService.GetPages().OfType<IDFAPage>().ToList()
                    .Select(
                        async p =>
                            new PageTemplatesModel
                            {
                                Id = p.UrlName,
                                Name = p.PageName,
                                Templates =
                                    (await _templates.GetAll(p.UrlName, cancellationToken))
                                        .Where(t => t.User == _user.Identity.Name)
                                        .Select(t => new PageTemplateModel { Id = t.Id.ToString(), Name = t.Name })
                                        .ToArray()
                            }));
        }
    }
}
