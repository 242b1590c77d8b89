/*
 * Turns a file on disk into a row of display data for a DFA listing. The constructor reads the
 * file's name, size, creation time and MIME type, and builds a set of controller action links that
 * all carry the same id, folder and file name.
 */
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Mvc;
using WelroMex.Models.Shared;
using Humanizer;

namespace WelroMex.Models.DFA
{
    public class DFAItem
    {
        public DFAItem(FileInfo file, UrlHelper url, string id, string folder)
        {
            FileName = file.Name;
            // Formats the byte count as a human-readable size with two decimals, so 1536 bytes
            // becomes "1.50 KB".
            FileSize = file.Length.Bytes().Humanize("0.00");
            // The pattern gives the day, the full month name, the year, the 24-hour time and an
            // AM/PM designator. It uses the current culture.
            DateTime = file.CreationTime.ToString("dd MMMM yyyy HH:mmtt");
            ThumbnailUrl = Helpers.GetThumbnailForFile(url, file.FullName);
            // Every action link below targets the DFA controller with the same three route values,
            // so the actions tell apart items only by id, folder and file name.
            ApproveUrl = url.Action("Approve", "DFA", new {id, folder, file = file.Name});
            RejectUrl = url.Action("Reject", "DFA", new {id, folder, file = file.Name});
            DetailUrl = url.Action("Detail", "DFA", new {id, folder, file = file.Name});
            DisplayUrl = url.Action("DisplayFile", "DFA", new {id, folder, file = file.Name});
            DownloadUrl = url.Action("DownloadFile", "DFA", new {id, folder, file = file.Name});
            FileMimeType = MimeMapping.GetMimeMapping(file.FullName);
        }
        
        public string DisplayUrl { get; set; }
        public string DownloadUrl { get; set; }
        public string ThumbnailUrl { get; set; }
        public string DetailUrl { get; set; }
        public string FileName { get; set; }
        public string FileSize { get; set; }
        public string DateTime { get; set; }
        public string ApproveUrl { get; set; }
        public string RejectUrl { get; set; }
        public string FileMimeType { get; set; }
        public IList<ItemMetaDataField> Fields { get; set; }
    }
}
