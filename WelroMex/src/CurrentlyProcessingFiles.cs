/*
 * Tracks which file paths a user has claimed for processing. It keeps one entry per path with the
 * user name and the time the path was added or last refreshed. A claim counts as active for 15
 * minutes from that time. IsFileBeingProcessed drops a stale entry when it meets one, and the
 * message method reports whoever holds an entry still in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace WelroMex
{
    public class CurrentlyProcessingFiles
    {
        public List<ProcessingFile> FileList { get; set; }

        public CurrentlyProcessingFiles()
        {
            FileList = new List<ProcessingFile>();
        }

        public void AddFileToList(string filePath, string userName)
        {
            // Paths match by exact, case-sensitive string equality. Re-adding a known path
            // refreshes only its time and keeps the first user name.
            var existingFile = FileList.FirstOrDefault(f => f.FilePath == filePath);
            if (existingFile != null)
            {
                existingFile.TimeAdded = DateTime.Now;
            }
            else
            {
                var file = new ProcessingFile(filePath, userName);
                FileList.Add(file);
            }
        }

        public bool IsFileBeingProcessed(string filePath)
        {
            var existingFile = FileList.FirstOrDefault(f => f.FilePath == filePath);
            if (existingFile != null)
            {
                // Example: added at 10:00 and checked at 10:14 gives 14 minutes, so the file is
                // still busy. Checked at 10:15, it is 15 minutes, so the entry is removed and
                // false is returned.
                if ((DateTime.Now - existingFile.TimeAdded).TotalMinutes < 15)
                {
                    return true;
                }
                FileList.Remove(existingFile);
            }

            return false;
        }

        public string IsBeingProcessedMessage(string filePath)
        {
            var existingFile = FileList.FirstOrDefault(f => f.FilePath == filePath);
            if (existingFile != null)
            {
                return $"This file is currently being processed by {existingFile.UserName} since {existingFile.TimeAdded.ToShortTimeString()}.";
            }

            return null;
        }

        public class ProcessingFile
        {
            public string FilePath { get; set; }
            public string UserName { get; set; }
            public DateTime TimeAdded { get; set; }

            public ProcessingFile(string filePath, string userName)
            {
                FilePath = filePath;
                UserName = userName;
                TimeAdded = DateTime.Now;
            }
        }
    }
}
