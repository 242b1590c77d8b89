using System.Collections.Generic;
using System.Linq;

namespace PriraTor.WebApps.Metadata.Values
{
    public static class MetadataItemExtensions
    {
        /// <summary>
        /// The single values held by an item, each with an id that is its path from the item: a
        /// single item gives itself; the entries of a collection are numbered and the members of an
        /// object named, so "lines" holding rows of "qty" gives "lines.0.qty", "lines.1.qty".
        /// </summary>
        public static IEnumerable<SingleMetadataItem> Flatten(this IMetaDataItem item) => flatten(item.Id, item);

        private static IEnumerable<SingleMetadataItem> flatten(string path, IMetaDataItem item)
        {
            switch (item)
            {
                case SingleMetadataItem single:
                    return new[] {new SingleMetadataItem(path, single.Value) {Name = single.Name}};
                case CollectionMetadataItem collection:
                    return collection.SelectMany((child, i) => flatten($"{path}.{i}", child));
                case ObjectMetadataItem obj:
                    return obj.SelectMany(child => flatten($"{path}.{child.Id}", child));
                case MultipleMetadataItem multiple:
                    return multiple.Values.Select((value, i) => new SingleMetadataItem($"{path}.{i}", value.Value));
                case GridMetadataItem grid:
                    return grid.Rows.SelectMany((row, i) => row.Columns.SelectMany(column => flatten($"{path}.{i}.{column.Id}", column)));
                default:
                    return Enumerable.Empty<SingleMetadataItem>();
            }
        }
    }
}
