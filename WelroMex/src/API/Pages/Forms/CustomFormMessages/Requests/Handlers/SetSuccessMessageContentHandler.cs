/*
 * Stores a page's success-message template by writing MessageContent to success.html in the page's
 * folder under ~/App_Data/Templates/Forms, replacing any earlier version. The page comes from the
 * locator first so that page.Id names the folder. The folder is created when needed, and the
 * written text is echoed in the response.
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
    public class SetSuccessMessageContentHandler : IRequestHandler<SetSuccessMessageContentRequest, SetSuccessMessageContentResponse>
    {
        private readonly SettingsManager _settings;
        private readonly IFileSystem _filesystem;
        private readonly UrlHelper _urlHelper;
        private readonly IPageLocator<IFormsPage> _pageLocator;
        private readonly ISubmissionService _submissionService;

        public SetSuccessMessageContentHandler(SettingsManager settings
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

        public async Task<SetSuccessMessageContentResponse> Handle(SetSuccessMessageContentRequest request, CancellationToken cancellationToken)
        {
            var page = getPage(request.PageId);
            
            var helper =  new PathResolverHelper();
            var folder  = helper.Resolve($"~/App_Data/Templates/Forms/{page.Id}");
            // The name is joined with a forward slash, so the folder resolved from
            // ~/App_Data/Templates/Forms/p1 gets /success.html appended.
            var filename =   folder + "/success.html";

            // File.CreateText throws when the directory is missing, so a new page's folder is
            // created before the first write.
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            // CreateText truncates an existing file, so the stored template is exactly this
            // request's text; null content yields an empty file.
            using (var outputFile = File.CreateText(filename))
            {
                outputFile.Write(request.MessageContent);
            }

            // The response repeats the request text rather than reading the file back.
            var response = new SetSuccessMessageContentResponse()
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
