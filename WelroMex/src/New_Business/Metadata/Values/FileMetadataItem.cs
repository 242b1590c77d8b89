/*
 * Metadata item that names a set of files. Id and Name identify it, Files holds the files, and
 * Attributes starts as an empty list.
 */
using System.Collections.Generic;
using PriraTor.WebApps.Core.Metadata;

namespace WelroMex.New_Business.Metadata.Values
{
    public class FileMetadataItem : IMetaDataItem
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public ICollection<IMetaDataItemAttribute> Attributes { get; } = new List<IMetaDataItemAttribute>();

        public IEnumerable<IMetadataFile> Files { get; set; }
    }
}
