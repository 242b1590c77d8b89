/*
 * Gives event-sourced aggregates their version counting and event dispatch. ApplyChange and
 * LoadFromHistory both route each event through apply, which finds by reflection the aggregate's
 * Apply overload for that exact event type and caches it per pair of types. New events stay in a
 * pending list until MarkChangesAsCommitted folds their count into Version.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PriraTor.WebApps.Common.Domain
{
    /// <summary>
    /// Event-sourced aggregate: <see cref="ApplyChange"/> records a new event and hands it to the
    /// aggregate's own <c>Apply(TheEvent)</c> method (any visibility), which changes the state; the same
    /// methods replay the history when the aggregate is loaded.
    /// </summary>
    public abstract class AggregateRoot : IEventProvider<IDomainEvent>
    {
        /// <summary>
        /// Shared by all aggregates. A null result is cached too, so an event type without an Apply
        /// method is skipped on later calls without another search.
        /// </summary>
        private static readonly ConcurrentDictionary<(Type, Type), MethodInfo> ApplyMethods = new ConcurrentDictionary<(Type, Type), MethodInfo>();
        private readonly List<IDomainEvent> _changes = new List<IDomainEvent>();

        public Guid Id { get; protected set; }

        public int Version { get; private set; }

        /// <summary>
        /// Returns a copy, so callers can enumerate it while more changes are added.
        /// </summary>
        public IEnumerable<IDomainEvent> GetChanges() => _changes.ToList();

        public void MarkChangesAsCommitted()
        {
            Version += _changes.Count;
            _changes.Clear();
        }

        public void LoadFromHistory(IEnumerable<IDomainEvent> history)
        {
            foreach (var @event in history)
            {
                apply(@event);
                // Version follows the stored events, so the history must arrive in version order.
                Version = @event.Version;
            }
        }

        protected void ApplyChange(IDomainEvent @event)
        {
            // Apply runs before AggregateId and Version are set on the event.
            apply(@event);
            @event.AggregateId = Id;
            // Numbering continues after the stored and pending events: Version 4 with two pending
            // gives 7.
            @event.Version = Version + _changes.Count + 1;
            _changes.Add(@event);
        }

        private void apply(IDomainEvent @event)
        {
            var method = ApplyMethods.GetOrAdd((GetType(), @event.GetType()), key => findApply(key.Item1, key.Item2));
            method?.Invoke(this, new object[] { @event });
        }

        private static MethodInfo findApply(Type aggregate, Type eventType)
        {
            for (var type = aggregate; type != null; type = type.BaseType)
            {
                // DeclaredOnly combined with the base-type loop finds private Apply methods
                // declared on base classes. The parameter type must equal the event type exactly,
                // so an Apply taking a base event type is not used.
                var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == "Apply" && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == eventType);
                if (method != null)
                    return method;
            }

            return null;
        }
    }
}
