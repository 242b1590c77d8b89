using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Hosting;
using System.Xml.Serialization;
using MediatR;
using WelroMex.New_Business.Types.Form.Template;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Forms;
using WelroMex.WebAPI.Models.Account.Templates;
using WelroMex.Pages;

namespace WelroMex.WebAPI.Commands.Account.Templates
{
    /// <summary>
    /// Lists the current user's saved form templates, grouped under every IDFAPage returned by the
    /// page service.
    /// </summary>
    public class GetTemplatesQueryHandler : IRequestHandler<GetTemplatesQuery, PageTemplatesModel[]>
    {
        private readonly IPageService _pageService;
        private readonly IPrincipal _user;

        public GetTemplatesQueryHandler(IPageService pageService, IPrincipal user)
        {
            _pageService = pageService;
            _user = user;
        }

        public Task<PageTemplatesModel[]> Handle(GetTemplatesQuery message, CancellationToken cancellationToken)
        {
            // This query is lazy. Each FirstOrDefault below runs the directory scan and XML
            // deserialization again.
            var templates =
                GetTemplates().Where(t => t.User == _user.Identity.Name)
                    .GroupBy(template => template.PageId);

            return
                Task.FromResult(
                _pageService.GetPages().OfType<IDFAPage>().ToList()
                    .Select(
                        p =>
                            new PageTemplatesModel
                            {
                                Id = p.UrlName,
                                Name = p.PageName,
                                Templates =
                                    templates.FirstOrDefault(t => t.Key == p.UrlName)?
                                        .Select(t => new PageTemplateModel { Id = t.Id, Name = t.Name })
                                        .ToArray() ?? new PageTemplateModel[0]
                            }).ToArray());
        }

        private IQueryable<FormTemplate> GetTemplates()
        {
            // Each subdirectory under the Templates folder holds at most one template, read from
            // its "template.xml".
            var directory = new DirectoryInfo(HostingEnvironment.MapPath($"~/App_Data/DFA/Templates"));

            if (!directory.Exists)
            {
                // With no Templates folder, every page is returned with an empty Templates array.
                return Enumerable.Empty<FormTemplate>().AsQueryable();
            }
            var xmlSerializer = new XmlSerializer(typeof(FormTemplate));
            return
                directory.EnumerateDirectories()
                    .Select(d => d.GetFiles().FirstOrDefault(f => f.Name == "template.xml"))
                    .Where(f => f != null)
                    .Select(info =>
                    {
                        using (var stream  = info.OpenRead()) {
                            return (FormTemplate) xmlSerializer.Deserialize(stream);
                        }
                    })
                    .AsQueryable();
        }
    }
}
