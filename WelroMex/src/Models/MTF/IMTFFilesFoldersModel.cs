/*
 * Describes one view of a folder browser: the subfolders and files at the current level, the
 * breadcrumb trail leading to it, an auto-refresh setting and whether downloads are allowed.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;

namespace WelroMex.Models.MTF
{
    public class MTFFoldersFilesModel
    {
        public IEnumerable<MTFFolderModel> Folders { get; set; }
        public IEnumerable<MTFFileModel> Files { get; set; }
        public IEnumerable<MTFBreadCrumbItemModel> BreadCrumb { get; set; }
        /// <summary>
        /// AutoRefresh defaults to 0, and AllowDownload defaults to false.
        /// </summary>
        public int AutoRefresh { get; set; }
        public bool AllowDownload { get; set; }

        /// <summary>
        /// The constructor starts all three collections as empty lists, so a view can enumerate
        /// them without null checks even when nothing is assigned.
        /// </summary>
        public MTFFoldersFilesModel()
        {
            Folders = new List<MTFFolderModel>();
            Files = new List<MTFFileModel>();
            BreadCrumb = new List<MTFBreadCrumbItemModel>();
        }
    }

    public class MTFFolderModel
    {
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Count and DateTime are strings, so any formatting happens before they are set.
        /// </summary>
        public string Count { get; set; }
        public string DateTime { get; set; }
        public string ViewUrl { get; set; }
    }

    public class MTFFileModel
    {
        public string Name { get; set; }
        public string DateTime { get; set; }
        public string ViewUrl { get; set; }
    }

    public class MTFBreadCrumbItemModel
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }
}
