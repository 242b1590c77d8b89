/*
 * Produces the rendered save message for a page. It looks up the page and loads the saved form
 * named by SaveId. When the page has a save.html template, it fills that template through a filter
 * that is given the page name, the continue and start-over links, the save token and the form's
 * metadata. The raw text arrives through MediatR from GetSaveMessageContentHandler, and this
 * handler adds the existence check and the rendering.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Mvc;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Forms;
using PriraTor.WebApps.Forms.Forms;
using PriraTor.WebApps.Forms.Queries;
using PriraTor.WebApps.Forms.Submissions;
using PriraTor.WebApps.Util.Filter;
using PriraTor.WebApps.Util.Filter.Data;
using PriraTor.WebApps.Util.Filter.Runtime;
using WelroMex.API.Pages.Forms.CustomFormMessages.Models;
using WelroMex.MVC.Helpers;
using MediatR;
using System.IO.Abstractions;


namespace WelroMex.API.Pages.Forms.CustomFormMessages.Requests.Handlers
{
    public class GetSaveMessageHandler : IRequestHandler<GetSaveMessageRequest, GetSaveMessageResponse>
    {
        private readonly IFileSystem _filesystem;
        private readonly UrlHelper _urlHelper;
        private readonly IPageLocator<IFormsPage> _pageLocator;
        private readonly ISubmissionService _submissionService;
        private readonly IMediator _mediator;
        private readonly IFormStorageRepository _formStorage;

        public GetSaveMessageHandler(IFileSystem filesystem
            , UrlHelper urlHelper
            , IPageLocator<IFormsPage> pageLocator
            , IMediator mediator
            , IFormStorageRepository formStorage)
        {
            _filesystem = filesystem;
            _urlHelper = urlHelper;
            _pageLocator = pageLocator;
            _mediator = mediator;
            _formStorage = formStorage;
            _formStorage = formStorage;
        }

        public async Task<GetSaveMessageResponse> Handle(GetSaveMessageRequest request, CancellationToken cancellationToken)
        {
            // The page, the form and the stored form data are all loaded before the template
            // check, so these lookups run even for pages without save.html.
            var page = getPage(request.PageId);
            var formQuery = await getForm(request.SaveId, cancellationToken);
            var formData = await getFormData(formQuery, cancellationToken);
            var helper = new PathResolverHelper();
            var filename = helper.Resolve($"~/App_Data/Templates/Forms/{page.Id}/save.html");
            var response = new GetSaveMessageResponse()
            {
                HasMessage = File.Exists(filename),
                Content = ""
            };
            // With no template, the method returns HasMessage false and empty Content, and builds
            // no links or filter.
            if (!response.HasMessage)
            {
                return response;
            }

            // The continue link passes the request's page id and save token to the Generate action
            // of the DFA controller; the start-over link passes only page.Id, with no token.
            var continueUrl = _urlHelper.Action("Generate", "DFA",
                new { id = request.PageId, token = request.SaveToken });
            var startOverUrl = _urlHelper.Action("Generate", "DFA", new { id = page.Id });

            // Each member added below is a named value (pageName, startOverUrl, continueUrl,
            // saveToken) that the filter can use when it processes the template, together with the
            // form metadata.
            var filterBuilder = new FilterContextBuilderFactory().Default();
            filterBuilder.AddMember(new FilterPrimitive<string>(
                "pageName", page.Name));
            filterBuilder.AddMember(new FilterPrimitive<string>(
                "startOverUrl", startOverUrl));
            filterBuilder.AddMember(new FilterPrimitive<string>(
                "continueUrl", continueUrl));
            filterBuilder.AddMember(new FilterPrimitive<string>(
                "saveToken", request.SaveToken));
            //adding form metadata group 2802
            filterBuilder.AddMetadata(formData.Metadata);

            var filter = new FilterHelper(filterBuilder.Build());
            var contentRequest = new GetSaveMessageContentRequest(page.Id);
            var contentResponse = await _mediator.Send(contentRequest, cancellationToken);
            response.Content = await filter.Process(contentResponse.Content);
            // This is recomputed from the rendered text, so a template that exists but renders to
            // an empty string still reports no message.
            response.HasMessage = !string.IsNullOrEmpty(response.Content);

            return response;
        }

        /// <summary>
        /// Loads the stored form from the form repository by the Id of the Form that the query
        /// returned.
        /// </summary>
        private async Task<IForm> getFormData(Form form
            ,CancellationToken cancellationToken)
        {
            return await _formStorage.GetForm(form.Id, cancellationToken);
        }

        /// <summary>
        /// Sends a FormQuery for the save id through MediatR and returns the Form on its result.
        /// </summary>
        private async Task<Form> getForm(Guid formId
            , CancellationToken cancellationToken)
        {
            //Get the form associated with SaveId
            var formQuery = new FormQuery(formId);
            var queryResult = await _mediator.Send(formQuery, cancellationToken);
            return queryResult.Form;
        }
        private IFormsPage getPage(string pageId)
        {
            return _pageLocator.GetPage(pageId);
        }
    }
}
