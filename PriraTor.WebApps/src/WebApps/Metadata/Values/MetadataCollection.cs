using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PriraTor.WebApps.Metadata.Values
{
    /// <summary>
    /// Metadata items in insertion order. Duplicate ids are allowed; lookups by id take the first.
    /// </summary>
    public class MetadataCollection : IMetadataCollection
    {
        private readonly List<IMetaDataItem> _items;

        public MetadataCollection(IEnumerable<IMetaDataItem> items = null)
        {
            _items = items?.ToList() ?? new List<IMetaDataItem>();
        }

        /// <summary>
        /// A new empty collection on every read, so adding to it never changes another caller's.
        /// </summary>
        public static MetadataCollection Empty => new MetadataCollection();

        public IMetaDataItem this[string id] => _items.FirstOrDefault(i => i.Id == id);

        public void Add(IMetaDataItem item) => _items.Add(item);

        public void Merge(IEnumerable<IMetaDataItem> other)
        {
            foreach (var item in other)
            {
                var index = _items.FindIndex(i => i.Id == item.Id);
                if (index < 0)
                {
                    _items.Add(item);
                }
                else
                {
                    _items[index] = item;
                }
            }
        }

        public IMetadataCollection CloneDeep() => new MetadataCollection(_items.Select(i => (IMetaDataItem) i.Clone()));

        public IEnumerator<IMetaDataItem> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
