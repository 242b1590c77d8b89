/*
 * Builds the admin view of a forms page. It finds the stored DFAPage by id in the cached app
 * settings, maps it to FormsPage with AutoMapper, lets the field strategy map the fields, then
 * fills in each sharing link's Url. The work is synchronous, and the result is wrapped in a
 * completed task. Link generation reads HttpContext.Current, so the handler must run inside an
 * ASP.NET request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using AutoMapper;
using WelroMex.Administration;
using WelroMex.API.Administration.Pages.Forms.Models;
using WelroMex.API.Administration.Shared.Fields;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Forms;
using MediatR;
using Serilog;

namespace WelroMex.API.Administration.Pages.Forms.Requests.Handlers
{
    internal class GetFormsPageRequestHandler : IRequestHandler<GetFormsPage, FormsPage>
    {
        /// <summary>
        /// Built once from AdministrationFormsPageProfile and shared by every instance.
        /// </summary>
        private static readonly IMapper Mapper = getMapper();
        private readonly IFieldPostMapStrategy _fieldStrategy;
        private readonly ILogger _logger = Log.ForContext<GetFormsPageRequestHandler>();
        private readonly SettingsManager _settings;
        private readonly UrlHelper _urlHelper;

        public GetFormsPageRequestHandler(SettingsManager settings, IFieldPostMapStrategy fieldStrategy,
            UrlHelper urlHelper)
        {
            _settings = settings;
            _fieldStrategy = fieldStrategy;
            _urlHelper = urlHelper;
        }

        public Task<FormsPage> Handle(GetFormsPage request, CancellationToken cancellationToken)
        {
            var result = getPage(request);
            var response = Mapper.Map<FormsPage>(result);
            // Fields go through the strategy after AutoMapper runs, writing into the already
            // mapped response.Fields.
            _fieldStrategy.ToModel(result.Fields, response.Fields);

            // This runs after mapping so the links are present; Sharing and Links must be non-null
            // here.
            generateLinkUrls(response.Sharing.Links);

            return Task.FromResult(response);
        }

        private void generateLinkUrls(IEnumerable<Link> links)
        {
            foreach (var link in links)
            {
                _logger.Debug("Generating best url for link {linkId}", link.Id);
                // Passing the request scheme makes Action return an absolute URL to the DFA
                // controller's Generate action, with the chosen link key as the id.
                link.Url = _urlHelper.Action("Generate", "DFA",
                    new {id = getBestLink(link)}, HttpContext.Current.Request.Url.Scheme);
            }
        }

        private string getBestLink(Link link)
        {
            // Alias takes priority when set: Alias "intake" gives id=intake, while a null or empty
            // Alias falls back to link.Id.
            if (!string.IsNullOrEmpty(link.Alias)) return link.Alias;

            return link.Id;
        }

        private static IMapper getMapper()
        {
            return new MapperConfiguration(cfg =>
            {
                cfg.AddProfile<AdministrationFormsPageProfile>();
            }).CreateMapper();
        }
        
        private DFAPage getPage(GetFormsPage request)
        {
            var page = _settings.Cached.AppPages.OfType<DFAPage>().FirstOrDefault(p => p.Id == request.Id);
            // If no DFAPage with that id is in the cached AppPages, an HttpException with status
            // 404 is thrown.
            if (page == null) throw new HttpException(404, "page " + request.Id + " could not be found");
            
            return page;
        }
    }
}
