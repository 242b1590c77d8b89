/*
 * Appendable list of history events that enumerates in insertion order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PriraTor.WebApps.Metadata
{
    public class HistoryEventCollection : IHistory
    {
        private readonly List<IHistoryEvent> _events;

        public HistoryEventCollection(IEnumerable<IHistoryEvent> events = null)
        {
            // Copies the input so later changes to the source sequence do not show here; a null
            // input starts an empty history.
            _events = events?.ToList() ?? new List<IHistoryEvent>();
        }

        public void Add(IHistoryEvent historyEvent) => _events.Add(historyEvent);

        public IEnumerator<IHistoryEvent> GetEnumerator() => _events.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
