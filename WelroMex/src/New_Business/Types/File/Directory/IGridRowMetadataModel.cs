/*
 * A grid row whose columns are a sequence of metadata items.
 */
using System.Collections.Generic;
using PriraTor.WebApps.Core.Metadata;


namespace WelroMex.New_Business.Types.File.Directory
{
    public interface IGridRowMetadataModel
    {
        IEnumerable<IMetaDataItem> Columns { get; }
    }
}
