/*
 * Stores a page's notification template by writing the request's MessageContent to
 * DFA-Dispatch.html in that page's folder under ~/App_Data/Templates/Forms, then echoes the
 * content back. The page is resolved first so that page.Id names the folder. The folder is created
 * if absent, and the file is replaced wholesale on each call. The text is stored as sent, with no
 * rendering.
 */
using System.IO;
using System.IO.Abstractions;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Mvc;
using PriraTor.WebApps.Administration;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Forms;
using PriraTor.WebApps.Forms.Submissions;
using WelroMex.Administration;
using WelroMex.API.Pages.Forms.CustomFormMessages.Models;
using PriraTor.WebApps.Util.Filter;
using PriraTor.WebApps.Util.Filter.Data;
using PriraTor.WebApps.Util.Filter.Runtime;
using WelroMex.MVC.Helpers;
using MediatR;


namespace WelroMex.API.Pages.Forms.CustomFormMessages.Requests.Handlers
{
    public class SetNotificationHtmlContentHandler : IRequestHandler<SetNotificationHtmlContentRequest, SetNotificationHtmlContentResponse>
    {
        private readonly SettingsManager _settings;
        private readonly IFileSystem _filesystem;
        private readonly UrlHelper _urlHelper;
        private readonly IPageLocator<IFormsPage> _pageLocator;
        private readonly ISubmissionService _submissionService;

        public SetNotificationHtmlContentHandler(SettingsManager settings
            , IFileSystem filesystem
            , UrlHelper urlHelper
            , IPageLocator<IFormsPage> pageLocator
            , ISubmissionService submissionService)
        {
            _settings = settings;
            _filesystem = filesystem;
            _urlHelper = urlHelper;
            _pageLocator = pageLocator;
            _submissionService = submissionService;
        }

        public async Task<SetNotificationHtmlContentResponse> Handle(SetNotificationHtmlContentRequest request, CancellationToken cancellationToken)
        {
            var page = getPage(request.PageId);
            
            var helper =  new PathResolverHelper();
            var folder  = helper.Resolve($"~/App_Data/Templates/Forms/{page.Id}");
            // The name is joined with a forward slash, so the folder resolved from
            // ~/App_Data/Templates/Forms/p1 gets /DFA-Dispatch.html appended.
            var filename =   folder + "/DFA-Dispatch.html";

            // File.CreateText needs an existing directory, so creating it here lets the first save
            // for a new page succeed.
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            // CreateText truncates any existing file, so the new text fully replaces the old; a
            // null MessageContent writes nothing and leaves an empty file.
            using (var outputFile = File.CreateText(filename))
            {
                outputFile.Write(request.MessageContent);
            }

            var response = new SetNotificationHtmlContentResponse()
            {
                Content = request.MessageContent
            };

            return response;
        } 

        private IFormsPage getPage(string pageId)
        {
            return _pageLocator.GetPage(pageId);
        }
    }
}
