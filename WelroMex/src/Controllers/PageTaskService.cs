using PriraTor.IntegrationServices.Client;
using WelroMex.Models.Settings.AppPages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNet.Identity;
using WelroMex.Integrations;

namespace WelroMex.Controllers
{
	/// <summary>
	/// Each instance starts its own polling loop on construction, and the loop runs for the life of
	/// the process.
	/// </summary>
	class PageTaskService : IPageTaskService
	{
		private readonly IPageTaskRepository _repository;
		private readonly IntegrationsRepository _integrationsRepository;
		private Task _backgroundWatcher;

		public PageTaskService(IPageTaskRepository repository, IntegrationsRepository integrationsRepository)
		{
			_repository = repository;
			_integrationsRepository = integrationsRepository;
			// Feeding exceptions back to code that started the task doesn't actually help anything.
			// It's better to just be able to handle them here.
			_backgroundWatcher = Task.Run(async () =>
			{
				DateTime? lastModified = null;
				while (true)
				{
					try
					{
						var lastUpdated = DateTime.UtcNow;
						// The first pass sends a null cutoff. Later passes ask only for tasks
						// changed after lastModified.
						var tasks = await _integrationsRepository.GetUploadTasks(CancellationToken.None, lastModified);
						// With results, the cutoff becomes the newest ModifiedOn returned. With
						// none, it falls back to 30 seconds before this poll began, so a poll at
						// 12:00:00 sets 11:59:30.
						lastModified = tasks.Any() ? tasks.Select(t => (DateTime?) t.ModifiedOn).OrderByDescending(t => t).FirstOrDefault() : lastUpdated - TimeSpan.FromSeconds(30);

						foreach (var modifiedTask in tasks)
						{
							try
							{
								var dbTask = _repository.GetTask(modifiedTask.Id.ToString());
								if (dbTask == null)
									continue;
								// Unchanged statuses are skipped so callbacks fire once per status
								// change, not once per poll.
								if (dbTask.Status == modifiedTask.StatusCode)
									continue;
								dbTask.StatusMessage = modifiedTask.StatusMessage;
								// Throws if the incoming status is null while the stored one is not.
								// The catch below then skips only this task.
								dbTask.Status = modifiedTask.StatusCode.Value;
								switch (modifiedTask.StatusCode)
								{
									case UploadTaskStatusCode.Completed:
										dbTask.OnSuccess();
										continue;
									case UploadTaskStatusCode.Failed:
										dbTask.OnFailure(dbTask);
										continue;
									default:
										continue;
								}
							}
							catch
							{
								// One task going wrong must not stop the rest of the batch
							}
						}
						// Runs only after every callback in the pass returns.
						_repository.CleanOlderThan(TimeSpan.FromDays(7));
					}
					catch
					{
						// Whatever happens here, don't exit the loop
					}
					// Kept outside the try so a failed pass still waits five seconds before
					// retrying.
					await Task.Delay(TimeSpan.FromSeconds(5));
				}
			});
		}

		public async Task WatchUploadTask(UploadTask uploadTask, IAppPage selectedPage, IPrincipal user, string documentName, Action onSuccess = null, Action<PageTask> onFailure = null)
		{
			_repository.AddWatchTask(
				uploadId: uploadTask.Id.ToString(),
				pageId: selectedPage.UrlName,
				userId: user.Identity.GetUserId(),
				onSuccess: onSuccess ?? (() => { }),
				onFailure: onFailure ?? delegate { },
				documentName: documentName
				);
		}
		/// <summary>
		/// A negative limit means no limit. Results are newest first, filtered by page and user
		/// only when given.
		/// </summary>
		public async Task<IEnumerable<PageTask>> GetTasksFor(string pageId = null, string userId = null, int limit = -1)
		{
			IQueryable<PageTask> tasks = 
				(pageId == null ? _repository.GetTasks() : _repository.GetTasks().Where(task => task.PageId == pageId))
					.OrderByDescending(t => t.LastUpdated);
			if (userId != null)
				tasks = tasks.Where(task => task.UserId == userId);
			return limit < 0 ? tasks : tasks
						.Take(limit);
		}
	}
}
