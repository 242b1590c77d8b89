/*
 * Keeps upload watch tasks in a plain in-memory list: AddWatchTask appends a PageTask with its
 * callbacks, GetActiveTasks and GetTask read them back, and CleanOlderThan prunes by LastUpdated.
 * Nothing is persisted, so the tasks are lost when the instance goes away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PriraTor.IntegrationServices.Client;
using WelroMex.Integrations.Exceptions;

namespace WelroMex.Integrations
{
    internal class MemoryUploadsRepository : IUploadsRepository
    {
        private readonly List<PageTask> _tasks = new List<PageTask>();

        public void AddWatchTask(string uploadId, string pageId, string userId, Action onSuccess, Action<PageTask> onFailure, string documentName)
        {
            _tasks.Add(new PageTask(uploadId, pageId, userId, documentName) { OnSuccess = onSuccess, OnFailure = onFailure });
        }

        public IEnumerable<PageTask> GetActiveTasks()
        {
            // Queued, Pending and InProgress count as active; any other status is left out.
            return _tasks.Where(t => t.Status == UploadTaskStatusCode.InProgress || t.Status == UploadTaskStatusCode.Pending || t.Status == UploadTaskStatusCode.Queued);
        }

        public PageTask GetTask(string id)
        {
            // AddWatchTask does not reject duplicate upload ids, so the first one added wins here.
            return _tasks.FirstOrDefault(t => t.UploadId == id);
        }

        public void CleanOlderThan(TimeSpan maxAge)
        {
            _tasks.RemoveAll(t => DateTime.UtcNow - t.LastUpdated > maxAge);
        }
        
        public IQueryable<PageTask> GetTasks(CancellationToken cancellationToken)
        {
            return _tasks.AsQueryable();
        }
    }
}
