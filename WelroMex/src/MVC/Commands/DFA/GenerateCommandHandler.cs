/*
 * Builds the form view model for a DFA page by sending the business generate command, mapping the
 * context's current page, and assembling fields, sections and submit/open URLs. Connector lookup
 * drop-downs are then filled by querying each field's integration, and a field is flagged when its
 * integration reports it is unauthorised. Finally each field receives upload and download URLs
 * tied to the encoded session id and the page Id. The page is read from the shared IAppPageContext
 * throughout, so that context must already hold a DFA page when Handle runs.
 */
using MediatR;
using WelroMex.Models.DFA;
using WelroMex.Models.Settings.AppPages;
using WelroMex.MVC.Models.DFA;
using WelroMex.New_Business.Commands.Pages.DFA;
using WelroMex.New_Business.Contexts.Pages;
using DFAGenerateCommand = WelroMex.New_Business.Commands.Pages.DFA.GenerateCommand;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Routing;
using WelroMex.Integrations;
using WelroMex.Integrations.Exceptions;
using WelroMex.Interfaces.Services;
using WelroMex.Models.Settings.Fields;
using WelroMex.WebAPI.Controllers;
using AutoMapper;
using static WelroMex.Helpers;
using WelroMex.Models.Shared;
using WelroMex.MVC.Models.Shared.Page;
using WelroMex.Types.Helpers;
using PriraTor.IntegrationServices.Client;

namespace WelroMex.MVC.Commands.DFA
{
    public class GenerateCommandHandler : IRequestHandler<GenerateCommand, GenerateModel>
    {
        private readonly IMediator _mediator;
        private readonly IAppPageContext _context;
        private readonly IMapper _mapper;
        private readonly IntegrationsRepository _integrationsRepository;
        private readonly IntegrationsHelper _integrationsHelper;

        private readonly IPageService _pageService;

        private readonly System.Web.Mvc.UrlHelper _urlHelper;

        private readonly EncodingHelper _encodingHelper;

        public GenerateCommandHandler(
            IMediator mediator,
            IAppPageContext context,
            IPageService pageService,
            System.Web.Mvc.UrlHelper urlHelper,
            EncodingHelper encodingHelper,
            IMapper mapper, IntegrationsRepository integrationsRepository, IntegrationsHelper integrationsHelper)

        {
            _mediator = mediator;
            _context = context;
            _pageService = pageService;
            _urlHelper = urlHelper;
            _encodingHelper = encodingHelper;
            _mapper = mapper;
            _integrationsRepository = integrationsRepository;
            _integrationsHelper = integrationsHelper;
        }

        public async Task<GenerateModel> Handle(GenerateCommand message, CancellationToken ct)
        {
            // An existing token takes precedence, and ExistingId is passed only when the token is
            // null.
            var c = new DFAGenerateCommand(
                message.PageId,
                message.ExistingToken ?? message.ExistingId,
                message.TemplateId);

            var result = await _mediator.Send(c, ct);

            // Route values for the Process action use the context page's UrlName and the session
            // returned by the business command.
            var d = new RouteValueDictionary(new { pageId = _context.Page.UrlName, session = result.Session.Id });

            // templateId is added only when editing a template, so ordinary submissions post
            // without it.
            if (message.EditingTemplate)
            {
                d.Add("templateId", message.TemplateId);
            }

            // Mapping throws NullReferenceException when the context page is not an IDFAPage.
            // VueFields falls back to the sections' VueFields, flattened, with sections whose list
            // is null skipped.
            var model = new GenerateModel
            {
                Page = _mapper.Map<PageModel>(_context.Page as IDFAPage ?? throw new System.NullReferenceException()),
                Fields = result.Fields?.ToArray(),
                Sections = result.Sections?.ToArray(),
                VueFields = result.VueFields ?? result.Sections?.Where(s => s.VueFields != null).SelectMany(f => f.VueFields),
                
                SubmitAction = _urlHelper.Action("Process", "DFA", d),
                OpenAction = _urlHelper.Action("Generate", "DFA", null),
                EditingTemplate = message.EditingTemplate,
                CanSave = true
            };

            // Connector drop-downs come from the top-level Fields when present, otherwise from the
            // fields of all sections.
            var connectorfields = model.Fields?.Where(f => f.FieldType == FieldTypes.ConnectorLookupDropDown) ??
                                  model.Sections.SelectMany(s => s.Fields).Where(f => f.FieldType == FieldTypes.ConnectorLookupDropDown);

            foreach (var connectorLookup in connectorfields)
            {
                // The field's configuration is found by FieldName on the page definition; First
                // throws if no name matches, and the cast yields null if the match is not a
                // ConnectorLookupField.
                var correspondingField = (_context.Page as IDFAPage).Fields.First(f => f.FieldName == connectorLookup.FieldName) as ConnectorLookupField;

                // This call sits outside the try block, so failures resolving the integration
                // propagate instead of being caught below.
                var integration = await _integrationsRepository.GetExistingIntegrationInstance(correspondingField.ConnectorSource, ct);

                try
                {
                    var session = _integrationsHelper.GetSession();
                    var placeholderInjector = _integrationsHelper.GetPlaceholderInjector(session);
                    var clientAuthorisation = _integrationsHelper.GetClientAuthorisation(session, integration.Id);

                    var results = await _integrationsRepository.Lookup(integration, correspondingField.Settings.ToDictionary(s => s.Key, s => s.Value), ct, placeholderInjector, clientAuthorisation);
                    // Keys fall back to Name when Value is null, so {Value=null, Name="A"} becomes
                    // "A"→"A"; ToDictionary throws on a duplicate key.
                    connectorLookup.ConnectorLookupItems = results.ToDictionary(l => l.Value ?? l.Name, l => l.Name);
                }
                catch (UnauthorisedIntegrationException)
                {
                    // Only the unauthorised case is caught: the field gets no items and is marked
                    // as needing authentication.
                    connectorLookup.ConnectorRequiresAuthentication = true;
                }
            }

            // Uses the same Fields-or-sections choice as the connector step, so every field of the
            // model gets URLs, not only upload-type fields.
            var allFields = model.Fields ?? model.Sections.SelectMany(s => s.Fields);
            AddTargetToUploadFields(allFields, result.Session);

            return model;
        }

        private void AddTargetToUploadFields(IEnumerable<ItemMetaDataField> fields, SessionModel sessionModel)
        {
            
            // The session id is base64-encoded once and shared by both URLs of every field;
            // GetFileRequestHandler decodes it with FromBase64.
            var targetUrl = _encodingHelper.ToBase64(sessionModel.Id);
            // pageKey is the page's Id rather than its UrlName.
            var pageKey = (_context.Page as IDFAPage).Id;
            foreach (var field in fields)
            {
                field.UploadFileUrl = _urlHelper.Action("UploadFile", "DFA", new
                {
                    session = targetUrl,
                    pageKey
                });
                field.DownloadUrl = _urlHelper.Action("File", "DFA", new
                {
                    session = targetUrl,
                    pageKey
                });
            }
        }
    }
}
