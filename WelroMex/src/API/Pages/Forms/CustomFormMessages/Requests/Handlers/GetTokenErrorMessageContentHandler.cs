/*
 * Returns a page's token-error template exactly as stored, reading tokenError.html from the page's
 * folder under ~/App_Data/Templates/Forms. Existence is checked with System.IO.File and the read
 * goes through the injected IFileSystem. GetTokenErrorMessageHandler renders the returned text.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.API.Pages.Forms.CustomFormMessages.Models;
using WelroMex.MVC.Helpers;
using MediatR;
using System.IO.Abstractions;


namespace WelroMex.API.Pages.Forms.CustomFormMessages.Requests.Handlers
{
    public class GetTokenErrorMessageContentHandler : IRequestHandler<GetTokenErrorMessageContentRequest, GetTokenErrorMessageContentResponse>
    {
        private readonly IFileSystem _filesystem;

        public GetTokenErrorMessageContentHandler(IFileSystem filesystem)
        {
            _filesystem = filesystem;
        }

        public async Task<GetTokenErrorMessageContentResponse> Handle(GetTokenErrorMessageContentRequest request, CancellationToken cancellationToken)
        {
            var helper =  new PathResolverHelper();
            // PageId is used as given, so page id p1 resolves
            // ~/App_Data/Templates/Forms/p1/tokenError.html.
            var filename = helper.Resolve($"~/App_Data/Templates/Forms/{request.PageId}/tokenError.html");
           
            var response = new GetTokenErrorMessageContentResponse()
            {
                Content = ""
            };

            // Without the file no exception is raised, and Content stays the empty string.
            if (File.Exists(filename))
            {
                try
                {
                    using (var fs = _filesystem.File.OpenRead(filename))
                        using (var Reader = new StreamReader(fs))
                        {
                            // ReadToEndAsync returns the whole file, so an empty file also yields
                            // empty Content.
                            response.Content = await Reader.ReadToEndAsync();
                        }

                   
                }
                catch (Exception e)
                {
                    throw e;
                }
                
            }

           return response;
        }

    }
}
