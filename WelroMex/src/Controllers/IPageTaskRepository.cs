using System;
using System.Linq;

namespace WelroMex.Controllers
{
    /// <summary>
    /// The page uploads being watched, by upload id.
    /// </summary>
    interface IPageTaskRepository
    {
        void AddWatchTask(string uploadId, string pageId, string userId, Action onSuccess, Action<PageTask> onFailure, string documentName);

        PageTask GetTask(string id);

        void CleanOlderThan(TimeSpan maxAge);

        IQueryable<PageTask> GetTasks();
    }
}
