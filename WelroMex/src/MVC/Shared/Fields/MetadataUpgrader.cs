/*
 * Converts grid and multiple metadata shapes into generic collection shapes and leaves every other
 * item as it is. A grid becomes a CollectionMetadataItem holding one ObjectMetadataItem per row,
 * whose column items are upgraded recursively. A multiple becomes a CollectionMetadataItem of
 * SingleMetadataItem values. Ids, names and attributes are copied across at each level.
 */
using System.Linq;
using PriraTor.WebApps.API.Contracts.Shared.Metadata;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Values;
using Serilog;

namespace WelroMex.MVC.Shared.Fields
{
    public class MetadataUpgrader
    {
        #region Fields

        private readonly ILogger _logger = Log.ForContext<MetadataUpgrader>();

        #endregion

        #region MetadataUpgrader

        public IMetadataCollection Upgrade(IMetadataCollection itemMetadata)
        {
            _logger.Debug("Upgrading collection");

            // Builds a new collection from the upgraded items, leaving the input collection
            // untouched; items needing no upgrade are reused as the same instances.
            return new MetadataCollection(itemMetadata.Select(Upgrade).ToList());
        }

        public IMetaDataItem Upgrade(IMetaDataItem item)
        {
            _logger.Debug("Upgrading value {id}", item.Id);

            switch (item)
            {
                case GridMetadataItem grid:
                    return upgradeGrid(grid);
                case MultipleMetadataItem multiple:
                    return upgradeMultiple(multiple);
                default:
                    _logger.Debug("No upgrades found for {id}:{type}", item.Id, item.GetType().FullName);
                    // Unrecognised types are returned as the same instance, not a copy.
                    return item;
            }
        }

        #endregion

        #region Helpers

        private IMetaDataItem upgradeGrid(GridMetadataItem grid)
        {
            _logger.Debug("Upgrading grid metadata item {id}", grid.Id);

            var collection = new CollectionMetadataItem(grid.Id) {Name = grid.Name};

            AttributeMapHelper.MapAttributes(grid.Attributes, collection.Attributes);

            foreach (var row in grid.Rows)
            {
                // Every row gets the id row, so rows are told apart only by their position in the
                // collection.
                var item = new ObjectMetadataItem("row");

                AttributeMapHelper.MapAttributes(row.Attributes, item.Attributes);

                foreach (var c in row.Columns)
                {
                    // Columns go through Upgrade again, so a grid or multiple nested inside a cell
                    // is converted too.
                    item.Add(Upgrade(c));
                }

                collection.Add(item);
            }

            return collection;
        }

        private IMetaDataItem upgradeMultiple(MultipleMetadataItem multiple)
        {
            _logger.Debug("Upgrading multiple metadata item {id}", multiple.Id);

            var collection = new CollectionMetadataItem(multiple.Id) {Name = multiple.Name};

            AttributeMapHelper.MapAttributes(multiple.Attributes, collection.Attributes);

            foreach (var multipleValue in multiple.Values)
            {
                // Each value becomes a SingleMetadataItem with the id value, keeping its text and
                // attributes; the mapper later joins these values with semicolons.
                var item = new SingleMetadataItem("value") {Value = multipleValue.Value};

                AttributeMapHelper.MapAttributes(multipleValue.Attributes, item.Attributes);

                collection.Add(item);
            }

            return collection;
        }

        #endregion
    }
}
