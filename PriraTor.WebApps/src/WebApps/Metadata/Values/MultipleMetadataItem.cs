using System.Collections.Generic;
using System.Linq;

namespace PriraTor.WebApps.Metadata.Values
{
    /// <summary>
    /// The older form of multiple value metadata, kept so stored values can still be read and then
    /// upgraded to a collection.
    /// </summary>
    public class MultipleMetadataItem : MetadataItemBase
    {
        public MultipleMetadataItem(string id) : base(id)
        {
        }

        public IList<MultipleMetadataValue> Values { get; set; } = new List<MultipleMetadataValue>();

        public override object Clone() => CloneBase(new MultipleMetadataItem(Id)
        {
            Values = Values.Select(v => new MultipleMetadataValue(v.Value) {Attributes = CloneAttributes(v.Attributes)}).ToList()
        });
    }

    public class MultipleMetadataValue
    {
        public MultipleMetadataValue(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public ICollection<IMetaDataItemAttribute> Attributes { get; set; } = new List<IMetaDataItemAttribute>();
    }
}
