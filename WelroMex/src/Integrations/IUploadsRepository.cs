/*
 * Tracks page upload tasks. It registers a watch with callbacks, where the failure callback
 * receives the PageTask, fetches tasks by id or as a cancellable query, and removes tasks older
 * than a given age.
 */
using System;
using System.Linq;
using System.Threading;

namespace WelroMex.Integrations
{
    public interface IUploadsRepository
    {
        void AddWatchTask(string uploadId, string pageId, string userId, System.Action onSuccess, System.Action<PageTask> onFailure, string documentName);
        PageTask GetTask(string id);
        void CleanOlderThan(TimeSpan maxAge);
        IQueryable<PageTask> GetTasks(CancellationToken cancellationToken);
    }
}
