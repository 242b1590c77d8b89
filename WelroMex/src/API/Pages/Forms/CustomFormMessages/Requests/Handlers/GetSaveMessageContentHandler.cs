/*
 * Returns a page's save-message template exactly as stored, reading save.html from the page's
 * folder under ~/App_Data/Templates/Forms. The virtual path is mapped to a disk path, existence is
 * checked with System.IO.File, and the text is read through the injected IFileSystem.
 * GetSaveMessageHandler sends this request and does the rendering itself.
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
    public class GetSaveMessageContentHandler : IRequestHandler<GetSaveMessageContentRequest, GetSaveMessageContentResponse>
    {
        private readonly IFileSystem _filesystem;

        public GetSaveMessageContentHandler(IFileSystem filesystem)
        {
            _filesystem = filesystem;
        }

        public async Task<GetSaveMessageContentResponse> Handle(GetSaveMessageContentRequest request, CancellationToken cancellationToken)
        {
            var helper =  new PathResolverHelper();
            // PageId goes into the path as given, so page id p1 resolves
            // ~/App_Data/Templates/Forms/p1/save.html.
            var filename = helper.Resolve($"~/App_Data/Templates/Forms/{request.PageId}/save.html");
           
            var response = new GetSaveMessageContentResponse()
            {
                Content = ""
            };

            // A missing file is not an error, and Content stays the empty string set above.
            if (File.Exists(filename))
            {
                try
                {
                    using (var fs = _filesystem.File.OpenRead(filename))
                        using (var Reader = new StreamReader(fs))
                        {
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
