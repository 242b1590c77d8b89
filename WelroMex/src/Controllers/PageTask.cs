/*
 * Tracks one watched upload, with fixed upload, page, user and document ids, plus a status and
 * message set within the assembly, success and failure callbacks, and a last-updated time.
 */
using System;
using PriraTor.IntegrationServices.Client;

namespace WelroMex.Controllers
{
	public class PageTask
	{
		public PageTask(string uploadId, string pageId, string userId, string documentName)
		{
			UploadId = uploadId;
			PageId = pageId;
			UserId = userId;
			DocumentName = documentName;
			// Stored in UTC, because the age check in CleanOlderThan subtracts it from
			// DateTime.UtcNow.
			LastUpdated = DateTime.UtcNow;
		}

		public string UploadId { get; }

		public string PageId { get; }

		public string UserId { get;  }

		public UploadTaskStatusCode Status { get; internal set; }

		public string StatusMessage { get; internal set; }

		public Action<PageTask> OnFailure { get; internal set; }

		public Action OnSuccess { get; internal set; }
		public DateTime LastUpdated { get; set; }
		public string DocumentName { get; }
	}
}
