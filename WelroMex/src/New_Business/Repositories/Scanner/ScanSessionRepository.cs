using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.New_Core.Interfaces.Services;
using WelroMex.New_Core.Types.Internal;

namespace WelroMex.New_Business.Repositories.Scanner
{
    /// <summary>
    /// The open scan sessions of the application, kept in memory by session id.
    /// </summary>
    public class ScanSessionRepository
    {
        private readonly ConcurrentDictionary<string, ScanSession> _sessions = new ConcurrentDictionary<string, ScanSession>();

        /// <summary>
        /// Caches a new session under a new id; false when the id is taken.
        /// </summary>
        public bool TryAdd(ScanSession session)
        {
            session.Id = session.Id ?? Guid.NewGuid().ToString("N");
            return _sessions.TryAdd(session.Id, session);
        }

        /// <summary>
        /// The session with this id, or null.
        /// </summary>
        public ScanSession Get(string sessionId)
        {
            return sessionId != null && _sessions.TryGetValue(sessionId, out var session) ? session : null;
        }

        /// <summary>
        /// Releases the session: it is no longer found.
        /// </summary>
        public void Remove(string sessionId)
        {
            _sessions.TryRemove(sessionId, out _);
        }

        public IEnumerable<ScanSession> Find(Func<ScanSession, bool> predicate)
        {
            return _sessions.Values.Where(predicate);
        }

        public void AddPage(string sessionId, ScannedPage page)
        {
            Get(sessionId)?.Pages.Add(page);
        }

        /// <summary>
        /// Removes the page from its session and deletes its file.
        /// </summary>
        public Task DeletePage(string sessionId, string pageId, CancellationToken ct)
        {
            var session = Get(sessionId);
            var page = session?.Pages.FirstOrDefault(p => p.Id == pageId);
            if (page != null)
            {
                session.Pages.Remove(page);
                page.Remove();
            }

            return Task.CompletedTask;
        }
    }
}
