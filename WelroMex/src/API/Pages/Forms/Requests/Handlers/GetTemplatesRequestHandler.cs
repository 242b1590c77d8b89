/*
 * Returns summaries of all templates for a page once the current user is authorized to view the
 * page's forms. The guard runs first and throws InvalidOperationException on denial. The template
 * service then loads the templates, and a shared static mapper turns them into TemplateSummary
 * objects. The user comes from the injected principal, not from the request.
 */
using AutoMapper;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Forms.Templates;
using WelroMex.API.Pages.Forms.Models;
using MediatR;
using Serilog;
using System;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using _TemplatesContracts = PriraTor.WebApps.Authorization.Contracts.Pages.Forms;

namespace WelroMex.API.Pages.Forms.Requests.Handlers
{
    public class GetTemplatesRequestHandler : IRequestHandler<GetTemplatesRequest, TemplateSummary[]>
    {
        /// <summary>
        /// Built once per type and shared by every handler instance, and it holds only the
        /// ITemplate to TemplateSummary map.
        /// </summary>
        private static readonly IMapper _mapper = createMapper();

        private readonly IPermissionsService _authz;
        private readonly ITemplateService _templateService;
        private readonly IPrincipal _user;
        private readonly ILogger _logger = Log.ForContext<GetTemplatesRequestHandler>();

        public GetTemplatesRequestHandler(
            IPermissionsService authz,
            ITemplateService templateService,
            IPrincipal user)
        {
            _authz = authz;
            _templateService = templateService;
            _user = user;
        }

        private static IMapper createMapper()
        {
            return new MapperConfiguration(a =>
            {
                a.CreateMap<ITemplate, TemplateSummary>();
            }).CreateMapper();
        }

        public async Task<TemplateSummary[]> Handle(GetTemplatesRequest message, CancellationToken ct)
        {
            //guard - for page
            guard(message);

            _logger.Debug("Getting templates for page");

            //get templates
            var templates = await _templateService.GetAll(message.PageId, ct);

            _logger.Debug("Mapping templates to model");

            // Mapping to an array type makes AutoMapper convert the whole collection, so a page
            // with no templates gives an empty array.
            return _mapper.Map<TemplateSummary[]>(templates);
        }

        private void guard(GetTemplatesRequest message)
        {
            _logger.Debug("Checking for page permissions for {pageId}", message.PageId);

            // View is the operation required, the same one needed to read the forms page, so any
            // user who may view the page may list its templates.
            if (!_authz.Authorize(
                _user,
                _TemplatesContracts.FormsResource.ForPage(message.PageId),
                _TemplatesContracts.Operations.ForPage.View))
            {
                throw new InvalidOperationException();
            }
        }
    }
}
