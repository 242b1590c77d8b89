using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Serilog.Core;
using Serilog.Events;

namespace WelroMex.Injection
{
    /// <summary>
    ///     This handles error trapping rolling back 20 events before an error was logged.
    /// </summary>
    internal class EwaEventSink : ILogEventSink
    {
        /// <summary>
        /// Counts events since the last Clean; Clean runs once this passes 100, so on the 101st
        /// event.
        /// </summary>
        private int _eventsSinceClean;

        public EwaEventSink()
        {
            Events = new ConcurrentDictionary<string, LinkedList<LogEvent>>();
        }

        private IDictionary<string, LinkedList<LogEvent>> Events { get; }

        public void Emit(LogEvent logEvent)
        {
            // Events without a Guid request id all share the empty-string context.
            var contextId = GetContextIdentifier(logEvent) ?? string.Empty;

            // Emits are serialized so the shared lists and the store are only changed by one thread at a time.
            lock (Events)
            {
                if (Events.ContainsKey(contextId))
                {
                    var ctxEvents = Events[contextId];
                    // Newest event goes at the head, so the tail holds the oldest and is what gets
                    // dropped past 20.
                    ctxEvents.AddFirst(logEvent);

                    // Keep under 20
                    if (ctxEvents.Count > 20)
                        ctxEvents.RemoveLast();
                }
                else
                {
                    var newCtx = new LinkedList<LogEvent>();
                    newCtx.AddFirst(logEvent);

                    Events.Add(contextId, newCtx);
                }

                _eventsSinceClean++;
                if (ShouldClean()) Clean();

                // Checked after every event, so a snapshot is written as soon as the event just stored
                // is Error or Fatal.
                LogCritical(contextId);
            }
        }

        /// <summary>
        ///     Logs a serial file containing a record of the lasts 20 events leading up
        ///     to and including the last one that was logged at LogEventLevel.Error or higher
        ///     against a context id
        /// </summary>
        /// <param name="contextId">(optional) The identifier of the context to save. NULL to ignore.</param>
        private void LogCritical(string contextId)
        {
            if (!Events.ContainsKey(contextId))
                return;

            var events = Events[contextId];
            // First is the newest event, the one just emitted.
            var last = events.First?.Value;
            if (last == null)
                return;

            if (last.Level >= LogEventLevel.Error)
            {
                // Colons in the sortable UTC time become dots because Windows file names can't
                // contain them; contexts without a request id are named "none".
                var snapshotPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                    $"App_Data\\Logging\\Events\\{DateTime.UtcNow.ToString("s").Replace(":", ".")}-{last.Level}-ctx({(string.IsNullOrWhiteSpace(contextId) ? "none" : contextId)}).ewalog");

                if (!Directory.Exists(Path.GetDirectoryName(snapshotPath)))
                    Directory.CreateDirectory(Path.GetDirectoryName(snapshotPath));

                using (var file = new FileStream(snapshotPath, FileMode.OpenOrCreate))
                {
                    using (var sw = new StreamWriter(file))
                    {
                        sw.WriteLine("=== ERROR SNAPSHOT FOR CONTEXT ===");
                        sw.WriteLine("CTX:\t" + contextId);
                        sw.WriteLine($"EVENT TIME:\t{last.Timestamp:u}");

                        sw.WriteLine("\n=== SNAPSHOT ===");
                        // Snapshot Data
                        foreach (var e in events.Reverse())
                            sw.WriteLine($"[{e.Level:G}] {e.Timestamp:u} {e.RenderMessage()}{(e.Exception == null ? string.Empty : e.Exception.Message + "\n" + e.Exception.StackTrace)}");
                    }
                }

                // Dropping the context after a snapshot means a later error in the same request
                // only shows events logged since this one.
                Events.Remove(contextId);
            }
        }

        /// <summary>
        ///     Go through the significant events
        /// </summary>
        private void Clean()
        {
            _eventsSinceClean = 0;
            // Removing during enumeration is allowed here because the store is a
            // ConcurrentDictionary.
            foreach (var kvp in Events)
            {
                // Keep unknowns
                if (kvp.Key == string.Empty)
                    continue;

                // Head is the newest event, so a context goes once it has been idle for over 10
                // minutes.
                var head = kvp.Value.First.Value;
                if (DateTimeOffset.Now - head.Timestamp > TimeSpan.FromMinutes(10))
                    Events.Remove(kvp.Key);
            }
        }

        private bool ShouldClean()
        {
            return _eventsSinceClean > 100;
        }

        /// <summary>
        ///     Gets an identifier for all loggable events that are part of the same 'context'
        /// </summary>
        /// <param name="logEvent">The event needing a context</param>
        /// <returns>An identifier for the context</returns>
        private string GetContextIdentifier(LogEvent logEvent)
        {
            // Only a Guid scalar counts; any other value returns null, which Emit maps to the
            // empty context.
            if (logEvent.Properties.ContainsKey("HttpRequestId"))
                // HTTP Request
                if (logEvent.Properties["HttpRequestId"] is ScalarValue scalar && scalar.Value is Guid guid)
                    return guid.ToString();

            return null;
        }
    }
}
