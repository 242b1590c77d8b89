/*
 * Holds aggregates in a dictionary keyed by id, one instance per id, until Clear empties it.
 */
using System;
using System.Collections.Generic;
using PriraTor.WebApps.Common.Domain;

namespace PriraTor.WebApps.Common.Infrastructure.EventStore
{
    /// <summary>
    /// The aggregates loaded or added in one unit of work, one instance per id.
    /// </summary>
    public interface IIdentityMap<TEvent>
    {
        void Add(IEventProvider<TEvent> eventProvider);

        IEventProvider<TEvent> Find(Guid id);

        IEnumerable<IEventProvider<TEvent>> All { get; }

        void Clear();
    }

    public class IdentityMap<TEvent> : IIdentityMap<TEvent>
    {
        private readonly Dictionary<Guid, IEventProvider<TEvent>> _providers = new Dictionary<Guid, IEventProvider<TEvent>>();

        /// <summary>
        /// Adding an id that is already present replaces the earlier instance rather than throwing.
        /// </summary>
        public void Add(IEventProvider<TEvent> eventProvider) => _providers[eventProvider.Id] = eventProvider;

        /// <summary>
        /// Returns null when the id was never added or has been cleared since.
        /// </summary>
        public IEventProvider<TEvent> Find(Guid id) => _providers.TryGetValue(id, out var provider) ? provider : null;

        /// <summary>
        /// A live view of the dictionary's values, not a copy.
        /// </summary>
        public IEnumerable<IEventProvider<TEvent>> All => _providers.Values;

        public void Clear() => _providers.Clear();
    }
}
