/*
 * Loads the success message HTML for a forms page from that page's template file under the
 * application base directory. It returns the file's whole text, or null when the file is absent.
 * All file access goes through the injected IFileSystem.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.API.Pages.Forms.CustomFormMessages.Models;
using MediatR;
using PriraTor.WebApps.Util.Exceptions;
using System.IO.Abstractions;

namespace WelroMex.API.Administration.Pages.Forms.Requests.Handlers
{
    public class GetSuccessMessageContentRequestHandler : IRequestHandler<GetSuccessMessageContentRequest, GetSuccessMessageContentResponse>
    {
        private readonly IFileSystem _filesystem;

        public GetSuccessMessageContentRequestHandler(IFileSystem filesystem)
        {
            _filesystem = filesystem;
        }

        public async Task<GetSuccessMessageContentResponse> Handle(GetSuccessMessageContentRequest request, CancellationToken cancellationToken)
        {
            // For example, PageId "abc" gives the base directory combined with
            // App_Data/Templates/Forms/abc/success.html.
            var path = _filesystem.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data/Templates/Forms/" + request.PageId + "/success.html");

            var file = _filesystem.FileInfo.FromFileName(path);
            // A missing template yields a null response rather than an exception, so callers must
            // handle null.
            if (!file.Exists) return null;

            using (var fs = file.OpenRead())
            using (var sr = new System.IO.StreamReader(fs))
            {
                return new GetSuccessMessageContentResponse(){Content = await sr.ReadToEndAsync()};
            }
        }
    }
}
