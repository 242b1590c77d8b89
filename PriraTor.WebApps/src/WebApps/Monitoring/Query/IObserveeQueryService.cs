using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Pages.Monitoring;

namespace PriraTor.WebApps.Monitoring.Query
{
    /// <summary>
    /// Browses what an observee watches as a tree of nodes: folders (or queues) holding files (or
    /// items). A null or empty node id stands for the observee's root.
    /// </summary>
    public interface IObserveeQueryService
    {
        Task<INodeSummary> GetNode(IObservee observee, string nodeId, CancellationToken cancellationToken);

        /// <summary>
        /// The direct children of the node, folders before files.
        /// </summary>
        Task<IEnumerable<INodeChild>> GetNodeChildren(IObservee observee, string nodeId, CancellationToken cancellationToken);

        /// <summary>
        /// The nodes above the node, from the root down to its parent; none for the root.
        /// </summary>
        Task<IEnumerable<INodeChild>> GetParents(IObservee observee, string nodeId, CancellationToken cancellationToken);

        /// <summary>
        /// Copies the content of the file node into the target.
        /// </summary>
        void ReadFileNodeData(IObservee observee, string fileId, Stream target);
    }

    /// <summary>
    /// The query service for one kind of observee.
    /// </summary>
    public interface IObserveeQueryService<in TObservee> : IObserveeQueryService where TObservee : IObservee
    {
    }

    /// <summary>
    /// Finds the query service for the kind of an observee.
    /// </summary>
    public interface IObserveeQueryResolver
    {
        IObserveeQueryService For(IObservee obs);
    }
}
