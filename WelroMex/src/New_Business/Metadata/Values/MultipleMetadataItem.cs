/*
 * Metadata item holding several values, each a MultipleMetadataItemValue with its own attribute
 * list alongside the item-level Attributes. All setters are internal, so only this assembly fills
 * them. Values has no initializer and stays null until it is assigned, while both Attributes lists
 * start empty.
 */
using System.Collections;
using System.Collections.Generic;
using PriraTor.WebApps.Core.Metadata;

namespace WelroMex.New_Business.Metadata.Values
{
    public class MultipleMetadataItem : IMetaDataItem
    {
        /// <inheritdoc />
        public string Id { get; internal set; }

        /// <inheritdoc />
        public string Name { get; internal set; }

        /// <inheritdoc />
        public ICollection<IMultipleMetadataItemValue> Values { get; internal set; }

        /// <inheritdoc />
        public ICollection<IMetaDataItemAttribute> Attributes { get; internal set; } = new List<IMetaDataItemAttribute>();
    }
    
    public class MultipleMetadataItemValue : IMultipleMetadataItemValue
    {
        /// <summary>
        /// The value is fixed at construction here; afterwards, only this assembly can change it.
        /// </summary>
        public MultipleMetadataItemValue(string value)
        {
            Value = value;
        }

        public ICollection<IMetaDataItemAttribute> Attributes { get; internal set; } = new List<IMetaDataItemAttribute>();
        public string Value { get; internal set; }
    }
}
