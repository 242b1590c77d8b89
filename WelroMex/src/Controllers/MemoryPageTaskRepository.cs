/*
 * Keeps page tasks in an in-memory list, with one lock object serializing every add, lookup,
 * cleanup and query. Reads copy the matching tasks into a new list while holding the lock, so
 * callers enumerate a snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriraTor.IntegrationServices.Client;

namespace WelroMex.Controllers
{
	class MemoryPageTaskRepository : IPageTaskRepository
	{
		private readonly List<PageTask> _tasks = new List<PageTask>();
		private readonly object _sync = new object();

		public void AddWatchTask(string uploadId, string pageId, string userId, Action onSuccess, Action<PageTask> onFailure, string documentName)
		{

			lock (_sync)
			{
				_tasks.Add(new PageTask(uploadId, pageId, userId, documentName)
				{
					OnSuccess = onSuccess,
					OnFailure = onFailure
				});
			}
		}

		public IEnumerable<PageTask> GetActiveTasks()
		{
			lock (_sync)
			{
				// The list is built inside the lock, so later enumeration never races with Add or
				// RemoveAll.
				return _tasks.Where(t =>
					t.Status == UploadTaskStatusCode.CheckedIn
					|| t.Status == UploadTaskStatusCode.CheckOutFailed
					|| t.Status == UploadTaskStatusCode.ReceivedFromClient
					).ToList();
			}
		}

		public PageTask GetTask(string id)
		{
			lock (_sync)
			{
				// Null when no task has that upload id; if an id was added twice, the earliest
				// task wins.
				return _tasks.FirstOrDefault(t => t.UploadId == id);
			}
		}

		public void CleanOlderThan(TimeSpan maxAge)
		{
			lock (_sync)
			{
				_tasks.RemoveAll(t => DateTime.UtcNow - t.LastUpdated > maxAge);
			}
		}

		public IQueryable<PageTask> GetTasks()
		{
			lock (_sync)
			{
				return _tasks.ToList().AsQueryable();
			}
		}
	}
}
