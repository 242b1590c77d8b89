/*
 * Turns the untyped calls of IObserveeQueryService into typed ones. Each public method casts the
 * observee to TObservee and passes it, with the other arguments unchanged, to the protected
 * abstract overload that a subclass implements. An observee of the wrong kind, or a null one,
 * fails with ArgumentException before any subclass code runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Pages.Monitoring;

namespace PriraTor.WebApps.Monitoring.Query
{
    /// <summary>
    /// Base of the query services: hands each call on with the observee as its own kind.
    /// </summary>
    public abstract class ObserveeQueryService<TObservee> : IObserveeQueryService<TObservee> where TObservee : class, IObservee
    {
        /// <summary>
        /// Not async, so a failed cast throws when the method is called rather than through the
        /// returned task.
        /// </summary>
        public Task<INodeSummary> GetNode(IObservee observee, string nodeId, CancellationToken cancellationToken) =>
            GetNode(cast(observee), nodeId, cancellationToken);

        public Task<IEnumerable<INodeChild>> GetNodeChildren(IObservee observee, string nodeId, CancellationToken cancellationToken) =>
            GetNodeChildren(cast(observee), nodeId, cancellationToken);

        public Task<IEnumerable<INodeChild>> GetParents(IObservee observee, string nodeId, CancellationToken cancellationToken) =>
            GetParents(cast(observee), nodeId, cancellationToken);

        public void ReadFileNodeData(IObservee observee, string fileId, Stream target) =>
            ReadFileNodeData(cast(observee), fileId, target);

        protected abstract Task<INodeSummary> GetNode(TObservee observee, string nodeId, CancellationToken cancellationToken);

        protected abstract Task<IEnumerable<INodeChild>> GetNodeChildren(TObservee observee, string nodeId, CancellationToken cancellationToken);

        protected abstract Task<IEnumerable<INodeChild>> GetParents(TObservee observee, string nodeId, CancellationToken cancellationToken);

        protected abstract void ReadFileNodeData(TObservee observee, string fileId, Stream target);

        /// <summary>
        /// "as" gives null both for a null observee and for one of another type, so either leads to
        /// the exception. The message names both types, for example "DirectoryObservee expected,
        /// got null".
        /// </summary>
        private static TObservee cast(IObservee observee)
        {
            return observee as TObservee ??
                   throw new ArgumentException($"{typeof(TObservee).Name} expected, got {observee?.GetType().Name ?? "null"}", nameof(observee));
        }
    }
}
