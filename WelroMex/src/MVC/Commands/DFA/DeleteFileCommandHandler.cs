/*
 * Deletes one uploaded file from a page's session folder. Handle decodes the session token with
 * FromBase64. GetSessionDirectory turns the page's SessionDirectory and that id into a checked
 * physical folder, and the first file whose name starts with the upload id is removed.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Hosting;
using WelroMex.Interfaces.Services;
using WelroMex.Models.Settings.AppPages;
using WelroMex.Types.Helpers;
using MediatR;

namespace WelroMex.MVC.Commands.DFA
{
    public class DeleteFileCommandHandler :IRequestHandler<DeleteFileCommand,bool>
    {
        private readonly IPageService _pageService;
        private readonly EncodingHelper _encodingHelper;

        public DeleteFileCommandHandler(IPageService pageService, EncodingHelper encodingHelper)
        {
            _pageService = pageService;
            _encodingHelper = encodingHelper;
        }

        public Task<bool> Handle(DeleteFileCommand message, CancellationToken cancellationToken)
        {
            var sessionId = _encodingHelper.FromBase64(message.Session);
            var directory = GetSessionDirectory(message.PageKey, sessionId);

            // Only the first file whose name starts with UploadId is deleted, in GetFiles order;
            // with no match, ArgumentException is thrown instead of returning false.
            var file = directory.GetFiles().FirstOrDefault(f=>f.Name.StartsWith(message.UploadId)) ?? throw new
                ArgumentException();
            file.Delete();

            // The work is synchronous, and the result is always true because any failure surfaces
            // as an exception.
            return Task.FromResult(true);
        }

        private DirectoryInfo GetSessionDirectory(string pageId,string sessionId)
        {
            var page = GetPage(pageId);
            var baseDirectory = Path.GetFullPath(HostingEnvironment.MapPath(page.SessionDirectory));
            var sessionDirectory = Path.GetFullPath(Path.Combine(baseDirectory, sessionId));
            // The trailing separator stops a sibling such as "sessions2" from passing as inside
            // "sessions". A session id like "..\x" resolves outside the base and is rejected.
            var basePrefix = baseDirectory.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? baseDirectory
                : baseDirectory + Path.DirectorySeparatorChar;
            if (!sessionDirectory.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException();
            }
            return new DirectoryInfo(sessionDirectory);
        }
        private IDFAPage GetPage(string pageId)
        {
            // SingleOrDefault throws when two pages share a UrlName; a page that is absent or is
            // not an IDFAPage yields null.
            return _pageService.GetPages().SingleOrDefault(p => p.UrlName == pageId) as IDFAPage;
        }
    }
}
