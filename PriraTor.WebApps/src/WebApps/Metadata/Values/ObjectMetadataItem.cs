/*
 * Holds named child metadata items in the order they were added. Lookup by id and enumeration both
 * walk the private list, which Json.NET reads and writes as "Values". Clone copies each child.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace PriraTor.WebApps.Metadata.Values
{
    /// <summary>
    /// A group of named metadata items, such as one grid row or a JSON object.
    /// </summary>
    [JsonObject]
    public class ObjectMetadataItem : MetadataItemBase, IReadOnlyMetadataCollection
    {
        /// <summary>
        /// Private, but the attribute makes Json.NET write and read it, so the children survive a
        /// round trip.
        /// </summary>
        [JsonProperty("Values")]
        private readonly List<IMetaDataItem> _values = new List<IMetaDataItem>();

        public ObjectMetadataItem(string id) : base(id)
        {
        }

        public void Add(IMetaDataItem item) => _values.Add(item);

        /// <summary>
        /// Returns the first child with the id, or null when none matches. Add does not prevent
        /// duplicate ids.
        /// </summary>
        public IMetaDataItem this[string id] => _values.FirstOrDefault(v => v.Id == id);

        public IEnumerator<IMetaDataItem> GetEnumerator() => _values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override object Clone()
        {
            var clone = CloneBase(new ObjectMetadataItem(Id));
            // Null children stay null in the clone.
            clone._values.AddRange(_values.Select(v => (IMetaDataItem) v?.Clone()));
            return clone;
        }
    }
}
