/*
 * Metadata item for grid data that holds its rows as IGridRowMetadataModel entries. Id, Name and
 * Rows can be set only within this assembly. Attributes starts as an empty list that only this
 * assembly can replace.
 */
using PriraTor.WebApps.Core.Metadata;
using WelroMex.New_Business.Types.File.Directory;
using System.Collections.Generic;

namespace WelroMex.New_Business.Metadata.Values
{
    public class GridMetadataItem : IMetaDataItem
    {
        /// <inheritdoc />
        public string Id { get; internal set; }

        /// <inheritdoc />
        public string Name { get; internal set; }
        
        public IEnumerable<IGridRowMetadataModel> Rows { get; internal set; }

        public ICollection<IMetaDataItemAttribute> Attributes { get; internal set; } = new List<IMetaDataItemAttribute>();
    }
}
