/*
 * Resolves a stored upload by decoding the session id, locating that session's folder under the
 * page's configured session directory, and returning the first file whose name starts with the
 * upload id. The folder path is checked to lie inside the base directory before any files are
 * listed.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Hosting;
using MediatR;
using WelroMex.Interfaces.Services;
using WelroMex.Models.Settings.AppPages;
using WelroMex.Types.Helpers;

namespace WelroMex.MVC.Commands.DFA
{
    public class GetFileRequestHandler : IRequestHandler<GetFileQuery, GetFileQueryResponse>
    {
        private readonly IPageService _pageService;
        private EncodingHelper _encodingHelper;

        public GetFileRequestHandler(IPageService pageService, EncodingHelper encodingHelper)
        {
            _pageService = pageService;
            _encodingHelper = encodingHelper;
        }

        public Task<GetFileQueryResponse> Handle(GetFileQuery message, CancellationToken cancellationToken)
        {
            var sessionId = _encodingHelper.FromBase64(message.Session);

            var sessionDirectory = GetSessionDirectory(message.PageKey, sessionId);
            // FirstOrDefault yields null when no file matches, and the response then wraps null.
            var file = sessionDirectory.GetFiles().FirstOrDefault(f => f.Name.StartsWith(message.UploadId));

            return Task.FromResult(new GetFileQueryResponse(file));
        }

        private DirectoryInfo GetSessionDirectory(string pageId, string sessionId)
        {
            // MapPath turns the page's virtual SessionDirectory into a physical path, and
            // GetFullPath normalises it for the prefix check below.
            var baseDirectory = Path.GetFullPath(HostingEnvironment.MapPath(GetPage(pageId).SessionDirectory));
            var sessionDirectory = new DirectoryInfo(Path.Combine(baseDirectory, sessionId));

            // Appending the separator stops a sibling folder such as "sessions2" from passing the
            // prefix test for "sessions".
            var basePrefix = baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? baseDirectory
                : baseDirectory + Path.DirectorySeparatorChar;

            // DirectoryInfo normalises "..", so a session id like "..\x" resolves outside the base
            // directory and is rejected here.
            if (!sessionDirectory.FullName.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new DirectoryNotFoundException("Session directory not found");
            }

            return sessionDirectory;
        }

        private IDFAPage GetPage(string pageId)
        {
            // SingleOrDefault throws if several pages share the UrlName; the result is null when
            // none matches or the match is not an IDFAPage.
            return _pageService.GetPages().SingleOrDefault(p => p.UrlName == pageId) as IDFAPage;
        }
    }
}
