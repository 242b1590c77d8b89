using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Mvc;
using WelroMex.Models.Shared;

namespace WelroMex.Models.FAA
{
    /// <summary>
    /// A file waiting for approval in an approver's folder, with the links of its screens.
    /// </summary>
    public class FAAItem
    {
        public FAAItem(FileInfo file, UrlHelper url, string urlname, string folder)
        {
            FileName = file.Name;
            FileSize = file.Length;
            FileCreatedDate = file.CreationTime.ToString("yyyy-MM-dd HH:mm:ss");
            FileMimeType = MimeMapping.GetMimeMapping(file.Name);
            DetailUrl = url.Action("Detail", "FAA", new { urlname, folder, fileId = file.Name });
            DisplayUrl = url.Action("DisplayFile", "FAA", new { urlname, folder, fileId = file.Name });
            DownloadUrl = url.Action("DownloadFile", "FAA", new { urlname, folder, fileId = file.Name });
            // Another user opened the file in the last 15 minutes.
            IsCurrentlyBeingProcessed = Startup.CurrentlyProcessingFiles.IsFileBeingProcessed(file.FullName);
            ProcessingMessage = Startup.CurrentlyProcessingFiles.IsBeingProcessedMessage(file.FullName);
            History = new FileHistory[0];
        }

        public string FileName { get; set; }
        public long FileSize { get; set; }
        public string FileCreatedDate { get; set; }
        public string FileMimeType { get; set; }
        public string DetailUrl { get; set; }
        public string DisplayUrl { get; set; }
        public string DownloadUrl { get; set; }
        public bool IsCurrentlyBeingProcessed { get; set; }
        public string ProcessingMessage { get; set; }
        public List<ItemMetaDataField> MetaDataFields { get; set; }
        public IEnumerable<FileHistory> History { get; set; }

        /// <summary>
        /// The last history event when it routed the file here.
        /// </summary>
        public FileHistory CurrentRedirect { get; set; }
    }
}
