/*
 * Holds one exceptioned entry of a file's history: when it happened, who did it, and comments. It
 * points at the single shared ExceptionedHistoryEvent, which has a fixed id and name.
 */
using System;

namespace WelroMex.New_Business.Types.File.Directory
{
    internal class ExceptionedHistoryNode
    {
        private DateTime? _timestamp;

        public DateTime? Timestamp
        {
            get => _timestamp;
            // DateTime.MinValue is stored as null, so an unset default(DateTime) reads back as no
            // timestamp, while real dates pass through.
            internal set => _timestamp = value == DateTime.MinValue ? null : value;
        }

        public string User { get; internal set; }
        public string Comments { get; internal set; }
        /// <summary>
        /// Every node shares the one event instance, since its constructor is private.
        /// </summary>
        public ExceptionedHistoryEvent Event { get; } = ExceptionedHistoryEvent.Instance;
    }

    internal class ExceptionedHistoryEvent
    {
        public string Id { get; } = "exceptioned";
        public string Name { get; } = "Exceptioned";

        private ExceptionedHistoryEvent()
        {
        }

        public static ExceptionedHistoryEvent Instance { get; } = new ExceptionedHistoryEvent();
    }
}
