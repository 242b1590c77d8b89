/*
 * Turns a stored upload into the file description sent to the client. The MIME type comes from the
 * file name. Download and delete links point at FUA controller actions, keyed by page id, session
 * id and file name. Small image files get a thumbnail action link, known document types get a
 * static icon, and anything else gets the default icon.
 */
using System.Web.Mvc;
using PriraTor.WebApps.App.Upload;
using PriraTor.WebApps.Administration.Pages.Upload;
using WelroMex.MVC.Pages.Upload.Models;
using MimeKit;
using System.IO.Abstractions;
using System.Linq.Expressions;
using System.Security.AccessControl;


namespace WelroMex.MVC.Pages.Upload.Requests.Handlers
{
    public class UploadFileModelFactory
    {
        private readonly UrlHelper _url;
        private readonly IFileSystem _filesystem;
        private IUploadService _uploadService;

        public UploadFileModelFactory(UrlHelper url, IFileSystem filesystem)
        {
            _url = url;
            _filesystem = filesystem;
        }

        /// <summary>
        /// The download, delete and thumbnail links all carry the same page id, session id and file
        /// name, so they address the same stored file.
        /// </summary>
        public UploadFile GetFileModel(IUploadFile file, IUploadPage page, string sessionId)
        {
            return new UploadFile
            {
                Type = MimeTypes.GetMimeType(file.Name),
                Name = file.Name,
                DeleteType = "DELETE",
                DeleteUrl = _url.Action("Delete", "FUA", new {urlname = page.Id, sessionId = sessionId, fileName = file.Name}),
                Size = file.Length,
                ThumbnailUrl = getThumbnailUrl(file, page, sessionId),
                Url = _url.Action("Download", "FUA", new {urlname = page.Id, sessionId = sessionId, filename = file.Name})
            };
        }

        private string getThumbnailUrl(IUploadFile file, IUploadPage page, string sessionId)
        {
            var fileSize = file.Length;

            // GetExtension includes the leading dot and returns an empty string for names without
            // one. An empty extension matches no case below and gets the default icon.
            string extn = _filesystem.Path.GetExtension(file.Name);

            // If the file contains the type of image extension, we display it as an image. 
            if ((fileSize <= 5 * 1024 * 1024) && (isImage(extn.ToLower())))
            {

                return _url.Action("Thumbnail", "FUA", new {urlname = page.Id, sessionId = sessionId, name = file.Name});
            }

            // Matched exactly against the extension as written, including its dot.
            switch (extn)
            {
                case ".pdf":
                    return _url.Content("~/Content/images/file-type/pdf.png");
                case ".doc":
                case ".docx":
                    return _url.Content("~/Content/images/file-type/doc.png");
                case ".xls":
                case ".xlsx":
                    return _url.Content("~/Content/images/file-type/xls.png");
                case ".ppt":
                case ".pptx":
                    return _url.Content("~/Content/images/file-type/ppt.png");
                case ".eml":
                    return _url.Content("~/Content/images/file-type/eml.png");
            }

            // Reached for any extension that is neither a small image nor one of the listed
            // document types.
            return _url.Content("~/Content/images/file-type/default.png");
        }

        /// <summary>
        /// Expects a lower-cased extension with its dot. Only these four return true.
        /// </summary>
        private static bool isImage(string ext)
        {
            switch (ext)
            {
                case ".gif":
                case ".jpg":
                case ".png":
                case ".bmp":
                    return true;
                default:
                    return false;
            }
        }

    }
}
