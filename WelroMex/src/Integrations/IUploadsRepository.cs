using System;
using System.Linq;
using System.Threading;

namespace WelroMex.Integrations
{
    public interface IUploadsRepository
    {
        /// <summary>
        /// The callbacks are passed in, so they run whenever the watched upload task succeeds or
        /// fails; onFailure receives that task.
        /// </summary>
        void AddWatchTask(string uploadTaskId, string selectedPageUrlName, string getUserId, System.Action onSuccess, System.Action<PageTask> onFailure, string documentName);
        PageTask GetTask(string id);
        /// <summary>
        /// The argument is a TimeSpan despite its name.
        /// </summary>
        void CleanOlderThan(TimeSpan fromDays);
        IQueryable<PageTask> GetTasks(CancellationToken cancellationToken);
    }
}
