/*
 * Stores a page's save-message template by writing MessageContent to save.html in the page's
 * folder under ~/App_Data/Templates/Forms, the same file that GetSaveMessageContentHandler reads.
 * The page is looked up first so that page.Id names the folder. The folder is created when
 * missing, and the response echoes the written text.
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
    public class SetSaveMessageContentHandler : IRequestHandler<SetSaveMessageContentRequest, SetSaveMessageContentResponse>
    {
        private readonly SettingsManager _settings;
        private readonly IFileSystem _filesystem;
        private readonly UrlHelper _urlHelper;
        private readonly IPageLocator<IFormsPage> _pageLocator;
        private readonly ISubmissionService _submissionService;

        public SetSaveMessageContentHandler(SettingsManager settings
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

        public async Task<SetSaveMessageContentResponse> Handle(SetSaveMessageContentRequest request, CancellationToken cancellationToken)
        {
            var page = getPage(request.PageId);
            
            var helper =  new PathResolverHelper();
            var folder  = helper.Resolve($"~/App_Data/Templates/Forms/{page.Id}");
            // The name is joined with a forward slash, so the folder resolved from
            // ~/App_Data/Templates/Forms/p1 gets /save.html appended.
            var filename =   folder + "/save.html";

            // Without this step, File.CreateText would throw for a page that has never had a
            // template saved.
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            // Each call replaces the whole file, and a null MessageContent leaves it empty; the
            // using block closes the file before the response is returned.
            using (var outputFile = File.CreateText(filename))
            {
                outputFile.Write(request.MessageContent);
            }

            // Content is the request text, not the file read back from disk.
            var response = new SetSaveMessageContentResponse()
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
