/*
 * Loads a page's notification HTML template from a DFA-Dispatch.html file under the application's
 * form templates folder and returns its text. When no file exists at the resolved path, the
 * response carries an empty string instead of failing.
 */
using WelroMex.API.Pages.Forms.CustomFormMessages.Models;
using System.IO;
using System.IO.Abstractions;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.MVC.Helpers;
using MediatR;

namespace WelroMex.API.Pages.Forms.CustomFormMessages.Requests.Handlers
{
    public class GetNotificationHtmlContentHandler : IRequestHandler<GetNotificationHtmlContentRequest, GetNotificationHtmlContentResponse>
    {
        private readonly IFileSystem _filesystem;

        public GetNotificationHtmlContentHandler(IFileSystem filesystem)
        {
            _filesystem = filesystem;
        }

        public async Task<GetNotificationHtmlContentResponse> Handle(GetNotificationHtmlContentRequest request, CancellationToken cancellationToken)
        {
            // The page id is inserted into the path, so each page has its own folder; for page abc
            // the app-relative path is ~/App_Data/Templates/Forms/abc/DFA-Dispatch.html.
            var path = new PathResolverHelper().Resolve($"~/App_Data/Templates/Forms/{request.PageId}/DFA-Dispatch.html");
            var response = new GetNotificationHtmlContentResponse
            {
                Content = ""
            };
            // Existence is checked with the static File class rather than the injected file
            // system, so the read below only runs when the disk has the file.
            if (File.Exists(path))
            {
                try
                {
                    using (Stream fs = _filesystem.File.OpenRead(path))
                    {
                        using (StreamReader streamReader = new StreamReader(fs))
                            response.Content = await streamReader.ReadToEndAsync();
                    }
                }
                catch (System.Exception ex)
                {
                    
                    throw ex;
                }
            }
            return response;
        }
    }
}
