/*
 * Records one upload entry of a file's history: timestamp, user, comments, status and message, all
 * tied to the shared UploadHistoryEvent.
 */
using System;

namespace WelroMex.New_Business.Types.File.Directory
{
    internal class UploadHistoryNode
    {
        public UploadHistoryEvent Event { get; } = UploadHistoryEvent.Instance;

        public DateTime? Timestamp { get; internal set; }
        public string User { get; internal set; }
        public string Comments { get; internal set; }
        public UploadHistoryStatus Status { get; internal set; }
        public string Message { get; internal set; }
    }
}
