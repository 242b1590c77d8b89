using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PriraTor.WebApps.Metadata;

namespace PriraTor.WebApps.Indexing.Services
{
    /// <summary>
    /// Merges the documents of items into a target item.
    /// </summary>
    public interface IMergeService
    {
        Task Merge(Guid targetId, Guid[] items);
    }

    /// <summary>
    /// Splits an item's document into new items; answers their ids.
    /// </summary>
    public interface ISplitService
    {
        Task<Guid[]> Split(Guid sourceId, SplitTargets targets, string user);
    }

    public class SplitTargets
    {
        public SplitTargets(IEnumerable<SplitTarget> targets)
        {
            Targets = targets.ToList();
        }

        public IEnumerable<SplitTarget> Targets { get; }
    }

    /// <summary>
    /// A new document made of the source's pages from Index on.
    /// </summary>
    public class SplitTarget
    {
        public int Index { get; set; }

        public string Name { get; set; }

        public IMetadataCollection Metadata { get; set; }
    }
}
