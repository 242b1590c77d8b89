/*
 * Throttles queue creation per authenticated user. For each user ID, the queue service's all-pages
 * work starts at most once per 300 seconds, tracked in an in-memory dictionary guarded by a lock.
 * The work is started but not awaited. The last-run time is stored right after starting it, so a
 * failure in that work does not reopen the window. Clear empties the dictionary, so the next call
 * for any user runs again.
 */
using PriraTor.WebApps.Indexing.Services;
using Serilog;
using System;
using System.Security.Principal;
using System.Collections.Generic;
using Microsoft.AspNet.Identity;
using System.Threading;

namespace WelroMex
{
    public class LegacyQueueCreationFacade
    {
        private readonly IQueueService _queueService;

        private Dictionary<string, DateTime> _cache = new Dictionary<string, DateTime>();

        private readonly object _cacheLock = new object();

        /// <summary>
        /// Length of the per-user window, in seconds, compared with the TotalSeconds elapsed since
        /// the last run.
        /// </summary>
        private int _seconds = 300;

        private readonly ILogger _logger = Log.ForContext<LegacyQueueCreationFacade>();

        public LegacyQueueCreationFacade(IQueueService queueService)
        {
            _queueService = queueService;
        }

        public void Clear()
        {
            _logger.Debug("Clearing queue creation cache.");
            lock (_cacheLock) { _cache.Clear(); }
        }

        private DateTime? GetLastRun(string userId)
        {
            DateTime lastRun;
            bool found;
            lock (_cacheLock) { found = _cache.TryGetValue(userId, out lastRun); }
            if (found)
            {
                _logger.Debug($"Last run for user {userId} was {lastRun}.");
                return lastRun;
            }
            else
            {
                _logger.Debug($"No last run found for user {userId}.");
                return null;
            }
        }

        private void SetLastRun(string userId, DateTime dateTime)
        {
            _logger.Debug($"Settings last run for user {userId} to {dateTime}.");
            lock (_cacheLock) { _cache[userId] = dateTime; }
        }

        private bool ShouldRun(string userId)
        {
            _logger.Debug($"Determining if we should run queue creation for user {userId}.");
            var lastRun = GetLastRun(userId);
            if (lastRun.HasValue)
            {
                var sinceLastRun = DateTime.Now - lastRun;

                // Example: last run at 10:00:00 and a call at 10:04:59 gives 299 seconds, which is
                // under 300, so nothing runs. At 10:05:00 it is 300 and the queues are created
                // again.
                if (sinceLastRun.Value.TotalSeconds < _seconds)
                {
                    _logger.Debug($"Last run was {sinceLastRun.Value.TotalSeconds} seconds ago, so don't run.");
                    return false;
                }
            }
            _logger.Debug($"Last run value doesn't exist or has expired, so time to run.");
            return true;
        }

        public void CreateQueuesForUser(IPrincipal user)
        {
            if (user.Identity.IsAuthenticated)
            {
                var userId = user.Identity.GetUserId();
                if (ShouldRun(userId))
                {
                    _logger.Debug($"Attempting to create queues for user {user.Identity.GetUserId()}");
                    // The returned task is discarded, so this method returns before the queues
                    // exist and gets no exception from that work.
                    _ = _queueService.EnsureQueuesCreatedForAllPages(user, CancellationToken.None).ConfigureAwait(continueOnCapturedContext: false);
                    SetLastRun(userId, DateTime.Now);
                }
            }
        }
    }
}
