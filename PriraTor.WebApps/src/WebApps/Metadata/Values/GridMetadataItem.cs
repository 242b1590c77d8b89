using System.Collections.Generic;
using System.Linq;

namespace PriraTor.WebApps.Metadata.Values
{
    /// <summary>
    /// The older form of grid metadata, kept so stored grids can still be read and then upgraded
    /// to a collection of row objects.
    /// </summary>
    public class GridMetadataItem : MetadataItemBase
    {
        public GridMetadataItem(string id) : base(id)
        {
        }

        public IList<GridMetadataRow> Rows { get; set; } = new List<GridMetadataRow>();

        public override object Clone() => CloneBase(new GridMetadataItem(Id)
        {
            Rows = Rows.Select(r => new GridMetadataRow
            {
                Attributes = CloneAttributes(r.Attributes),
                Columns = r.Columns.Select(c => (IMetaDataItem) c.Clone()).ToList()
            }).ToList()
        });
    }

    public class GridMetadataRow
    {
        public ICollection<IMetaDataItemAttribute> Attributes { get; set; } = new List<IMetaDataItemAttribute>();

        public IList<IMetaDataItem> Columns { get; set; } = new List<IMetaDataItem>();
    }
}
