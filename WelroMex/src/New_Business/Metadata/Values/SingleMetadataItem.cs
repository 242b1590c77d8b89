/*
 * Metadata item carrying one string value. Id, Name and Value are publicly settable, while the
 * Attributes list, empty at first, can be replaced only within this assembly.
 */
using PriraTor.WebApps.Core.Metadata;
using System.Collections.Generic;

namespace WelroMex.New_Business.Metadata.Values
{
    public class SingleMetadataItem : IMetaDataItem
    {
        /// <inheritdoc />
        public string Id { get; set; }

        /// <inheritdoc />
        public string Name { get; set; }

        /// <inheritdoc />
        public string Value { get; set; }

        /// <inheritdoc />
        public ICollection<IMetaDataItemAttribute> Attributes { get; internal set; } = new List<IMetaDataItemAttribute>();
    }
}
