/*
 * One row of a grid metadata item, holding that row's column values as metadata items.
 */
namespace WelroMex.New_Business.Types.File.Directory
{
    using global::System.Collections.Generic;

    using PriraTor.WebApps.Core.Metadata;

    internal class GridRowMetadataItemModel : IGridRowMetadataModel
    {
        public IEnumerable<IMetaDataItem> Columns { get; internal set; }
    }
}
