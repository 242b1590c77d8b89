using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace PriraTor.WebApps.Metadata.Values
{
    /// <summary>
    /// An ordered list of metadata items, such as the selections of a multiple choice field or the
    /// rows of a grid.
    /// </summary>
    [JsonObject]
    public class CollectionMetadataItem : MetadataItemBase, IEnumerable<IMetaDataItem>
    {
        [JsonProperty("Values")]
        private readonly List<IMetaDataItem> _values;

        public CollectionMetadataItem(string id, IEnumerable<IMetaDataItem> values = null) : base(id)
        {
            _values = values?.ToList() ?? new List<IMetaDataItem>();
        }

        public void Add(IMetaDataItem item) => _values.Add(item);

        public IEnumerator<IMetaDataItem> GetEnumerator() => _values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override object Clone() =>
            CloneBase(new CollectionMetadataItem(Id, _values.Select(v => (IMetaDataItem) v?.Clone())));
    }
}
