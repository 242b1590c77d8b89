/*
 * Registers AutoMapper conversions between internal metadata items and API models. All of them
 * route through the recursive ToModel and FromModel helpers, so nested collections and objects map
 * at every depth. Reading a model only produces single, collection or object items, so grid and
 * multiple values sent out as collections come back in the newer shapes. Null items map to null
 * rather than failing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using PriraTor.WebApps.API.Contracts.Shared.Metadata;
using PriraTor.WebApps.API.Shared.Files.Models;
using PriraTor.WebApps.Metadata.Values;

namespace PriraTor.WebApps.Metadata.Serialization.Mapping
{
    /// <summary>
    /// Maps metadata items and collections to and from their API models. Older grid and multiple
    /// value items are written as the collections they are upgraded to. History events map to the
    /// API HistoryEvent.
    /// </summary>
    public class MetadataProfile : Profile
    {
        public MetadataProfile()
        {
            CreateMap<IMetaDataItem, MetadataItemModel>().ConvertUsing(item => ToModel(item));
            CreateMap<MetadataItemModel, IMetaDataItem>().ConvertUsing(model => FromModel(model));
            // A null model list yields a null collection, not an empty one.
            CreateMap<IEnumerable<MetadataItemModel>, IMetadataCollection>()
                .ConvertUsing(models => models == null ? null : new MetadataCollection(models.Select(FromModel)));
            // The timestamp becomes a DateTimeOffset at offset zero, and missing event metadata is
            // sent as an empty array.
            CreateMap<IHistoryEvent, HistoryEvent>()
                .ConvertUsing((e, _, context) => new HistoryEvent
                {
                    Type = e.Type,
                    Timestamp = e.Timestamp.ToDateTimeOffset(),
                    User = e.User,
                    Metadata = (e.Metadata ?? Enumerable.Empty<IMetaDataItem>()).Select(ToModel).ToArray()
                });
        }

        private static MetadataItemModel ToModel(IMetaDataItem item)
        {
            MetadataItemModel model;
            switch (item)
            {
                // Null in gives null out, so a null entry inside a collection stays a null entry
                // in the array.
                case null:
                    return null;
                case SingleMetadataItem single:
                    model = new SingleMetadataModel {Value = single.Value};
                    break;
                case CollectionMetadataItem collection:
                    model = new CollectionMetadataModel {Values = collection.Select(ToModel).ToArray()};
                    break;
                case ObjectMetadataItem obj:
                    model = new ObjectMetadataModel {Values = obj.Select(ToModel).ToArray()};
                    break;
                // A grid becomes a collection of objects, one per row, each with id "row", the
                // row's attributes, and its columns as values. For example, a grid of two rows of
                // three columns gives a collection of two objects of three values each.
                case GridMetadataItem grid:
                    model = new CollectionMetadataModel
                    {
                        Values = grid.Rows.Select(row => (MetadataItemModel) new ObjectMetadataModel
                        {
                            Id = "row",
                            Attributes = ToModels(row.Attributes),
                            Values = row.Columns.Select(ToModel).ToArray()
                        }).ToArray()
                    };
                    break;
                // Each value of a multiple item becomes a single model with id "value" that keeps
                // its text and attributes.
                case MultipleMetadataItem multiple:
                    model = new CollectionMetadataModel
                    {
                        Values = multiple.Values.Select(value => (MetadataItemModel) new SingleMetadataModel
                        {
                            Id = "value",
                            Value = value.Value,
                            Attributes = ToModels(value.Attributes)
                        }).ToArray()
                    };
                    break;
                default:
                    throw new NotSupportedException($"Metadata type {item.GetType().FullName} has no API model");
            }

            // Id, name and attributes are common to every kind, so they are set once after the
            // switch.
            model.Id = item.Id;
            model.Name = item.Name;
            model.Attributes = ToModels(item.Attributes);
            return model;
        }

        private static IMetaDataItem FromModel(MetadataItemModel model)
        {
            MetadataItemBase item;
            switch (model)
            {
                case null:
                    return null;
                case SingleMetadataModel single:
                    item = new SingleMetadataItem(single.Id, single.Value);
                    break;
                case CollectionMetadataModel collection:
                    // A missing Values array is read as empty rather than failing.
                    item = new CollectionMetadataItem(collection.Id, (collection.Values ?? new MetadataItemModel[0]).Select(FromModel));
                    break;
                case ObjectMetadataModel obj:
                    var objectItem = new ObjectMetadataItem(obj.Id);
                    foreach (var value in obj.Values ?? new MetadataItemModel[0])
                    {
                        objectItem.Add(FromModel(value));
                    }

                    item = objectItem;
                    break;
                default:
                    throw new NotSupportedException($"Metadata model {model.GetType().FullName} is not supported");
            }

            // Absent attributes become an empty list, so items read from the API never carry a
            // null attribute collection.
            item.Name = model.Name;
            item.Attributes = (model.Attributes ?? new MetadataAttributeModel[0])
                .Select(a => (IMetaDataItemAttribute) new MetaDataItemAttribute(a.Key, a.Value))
                .ToList();
            return item;
        }

        /// <summary>
        /// Null attributes give an empty array, so the API model never holds null here.
        /// </summary>
        private static MetadataAttributeModel[] ToModels(IEnumerable<IMetaDataItemAttribute> attributes) =>
            (attributes ?? Enumerable.Empty<IMetaDataItemAttribute>())
            .Select(a => new MetadataAttributeModel {Key = a.Key, Value = a.Value})
            .ToArray();
    }
}
