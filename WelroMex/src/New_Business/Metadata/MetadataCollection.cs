/*
 * List-backed IMetadataCollection. The constructor copies the given items, or starts empty when
 * passed null. Values returns a read-only wrapper over the live list, so later Add or Remove calls
 * show through it. Its setter replaces the list with a copy.
 */
using PriraTor.WebApps.Core.Metadata;
using System.Collections.Generic;
using System.Linq;

namespace WelroMex.New_Business.Metadata
{
    public class MetadataCollection : IMetadataCollection
    {
        public MetadataCollection(IEnumerable<IMetaDataItem> metadata = null)
        {
            _metadata = metadata?.ToList() ?? new List<IMetaDataItem>();
        }
        private List<IMetaDataItem> _metadata;
        public IReadOnlyCollection<IMetaDataItem> Values {
            get => _metadata.AsReadOnly();
            // Assigning null throws ArgumentNullException from ToList.
            set => _metadata = value.ToList();
        }

        public void Add(IMetaDataItem item) => _metadata.Add(item);

        public bool Remove(IMetaDataItem item) => _metadata.Remove(item);
    }
}
