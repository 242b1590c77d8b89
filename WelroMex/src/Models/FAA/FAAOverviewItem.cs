using System;

namespace WelroMex.Models.FAA
{
    /// <summary>
    /// One approver folder: its name, how many files wait in it and when the newest came.
    /// </summary>
    public class FAAOverviewItem
    {
        public FAAOverviewItem(string folderName, string fileCount, string folderUrl)
        {
            FolderName = folderName;
            FileCount = fileCount;
            FolderUrl = folderUrl;
        }

        public FAAOverviewItem(string folderName, string fileCount, DateTime lastFileDate, string folderUrl)
            : this(folderName, fileCount, folderUrl)
        {
            LastFileDate = lastFileDate;
        }

        public string FolderName { get; set; }
        public string FileCount { get; set; }

        /// <summary>
        /// Null for an empty folder.
        /// </summary>
        public DateTime? LastFileDate { get; set; }
        public string FolderUrl { get; set; }
    }
}
