/*
 * Tracks one page upload: the identity fields are fixed at construction, while status, message and
 * callbacks can be set only within this assembly. LastUpdated starts at the UTC construction time,
 * and MemoryUploadsRepository.CleanOlderThan prunes by it.
 */
using System;
using PriraTor.IntegrationServices.Client;

namespace WelroMex.Integrations
{
    public class PageTask
    {
        public PageTask(string uploadId, string pageId, string userId, string documentName)
        {
            UploadId = uploadId;
            PageId = pageId;
            UserId = userId;
            DocumentName = documentName;
            LastUpdated = DateTime.UtcNow;
        }

        public string UploadId { get; }

        public string PageId { get; }

        public string UserId { get; }

        public UploadTaskStatusCode Status { get; internal set; }
        public string StatusMessage { get; internal set; }

        public Action<PageTask> OnFailure { get; internal set; }

        public Action OnSuccess { get; internal set; }

        public DateTime LastUpdated { get; set; }

        public string DocumentName { get; }
        
    }
}
