/*
 * Holds a file's history nodes sorted by timestamp and exposes the newest one separately.
 */
namespace WelroMex.New_Business.Types.File.Directory
{
    using global::System.Collections.Generic;
    using global::System.Linq;

    using New_Core.Interfaces.Types.Files.History;

    internal class HistoryCollection : IHistoryCollection
    {
        public IEnumerable<IHistoryNode<IHistoryEvent>> Events { get; private set; }

        public IHistoryNode<IHistoryEvent> LastEvent { get; private set; }

        public static IHistoryCollection FromNodes(IEnumerable<IHistoryNode<IHistoryEvent>> sideByHistory)
        {
            // OrderBy is stable, so nodes with equal timestamps keep their input order, and null
            // timestamps sort first; a null input throws.
            var events = sideByHistory.OrderBy(s => s.Timestamp).ToList();
            // For an empty input, LastEvent is null.
            return new HistoryCollection()
            {
                Events = events,
                LastEvent = events.LastOrDefault()
            };
        }
    }
}
