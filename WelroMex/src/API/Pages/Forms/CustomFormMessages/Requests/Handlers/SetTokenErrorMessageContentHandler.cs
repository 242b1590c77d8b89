/*
 * Stores a page's token-error template by writing MessageContent to tokenError.html in the page's
 * folder under ~/App_Data/Templates/Forms. This is the file that
 * GetTokenErrorMessageContentHandler reads and GetTokenErrorMessageHandler renders. The folder is
 * named by page.Id from the locator and is created when absent; each call overwrites the file and
 * echoes the text.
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
    public class SetTokenErrorMessageContentHandler : IRequestHandler<SetTokenErrorMessageContentRequest, SetTokenErrorMessageContentResponse>
    {
        private readonly SettingsManager _settings;
        private readonly IFileSystem _filesystem;
        private readonly UrlHelper _urlHelper;
        private readonly IPageLocator<IFormsPage> _pageLocator;
        private readonly ISubmissionService _submissionService;

        public SetTokenErrorMessageContentHandler(SettingsManager settings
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

        public async Task<SetTokenErrorMessageContentResponse> Handle(SetTokenErrorMessageContentRequest request, CancellationToken cancellationToken)
        {
            var page = getPage(request.PageId);
            
            var helper =  new PathResolverHelper();
            var folder  = helper.Resolve($"~/App_Data/Templates/Forms/{page.Id}");
            // The name is joined with a forward slash, so the folder resolved from
            // ~/App_Data/Templates/Forms/p1 gets /tokenError.html appended.
            var filename =   folder + "/tokenError.html";

            // Creating the folder first keeps File.CreateText from throwing for a page with no
            // saved templates yet.
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            // Any existing tokenError.html is truncated and rewritten, and a null MessageContent
            // leaves an empty file.
            using (var outputFile = File.CreateText(filename))
            {
                outputFile.Write(request.MessageContent);
            }

            // Content is the request text, not the file read back from disk.
            var response = new SetTokenErrorMessageContentResponse()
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
