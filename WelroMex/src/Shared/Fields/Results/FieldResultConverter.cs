/*
 * Turns submitted field results into a metadata collection. Each field is paired with the first
 * non-null result whose Id equals the field's FieldName. A chain of type tests then maps that
 * result to a single, collection or object metadata item, and fields whose mapping yields null are
 * dropped. Grid rows recurse back through the same mapping, one object item per row.
 */
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Authentication;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Values;
using WelroMex.MVC.Forms.Fields.Translators;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace WelroMex.Shared.Fields.Results
{
	using IFieldResults = System.Collections.Generic.IEnumerable<IFieldResult>;

	internal class FieldResultConverter : IFieldResultConverter
	{
		public async Task<IMetadataCollection> ParseFieldResults(IFieldResults results, IEnumerable<Field> fields, CancellationToken ct)
		{
			// ToList forces the possibly deferred query from extractFields, so every lookup and
			// mapping runs here.
			return new MetadataCollection(extractFields(fields, results).ToList());
		}

		/// <summary>
		/// Maps one result by its runtime type and returns null when there is no result, an
		/// EmptyResult or an unsupported type. Multi-valued results become collections whose
		/// children are all named "value".
		/// </summary>
		private IMetaDataItem metadataGenerator(Field field, IFieldResult result)
		{
			IMetaDataItem? metadata = null;

			// A field with no matching result lands here, and extractFields then drops it.
			if (result == null)
			{
				return null;
			}

			if (result is CheckBoxFieldResult checkbox)
			{
				// For example, Values of ["A","B"] give a collection holding two "value" items,
				// "A" then "B".
				metadata = new CollectionMetadataItem(field.FieldName, checkbox.Values.Select(v => new SingleMetadataItem("value", null) { Value = v }))
				{
					Name = field.DisplayName
				};
			}
			else if (result is MultiSelectFieldResult multi)
			{
				metadata = new CollectionMetadataItem(field.FieldName, multi.Values.Select(v => new SingleMetadataItem("value", null) { Value = v }))
				{
					Name = field.DisplayName
				};
			}
			else if (result is RadioFieldResult radio)
			{
				metadata = new SingleMetadataItem(field.FieldName)
				{
					Name = field.DisplayName,
					Value = radio.Value
				};
			}
			else if (result is TextBoxFieldResult textBox)
			{
				metadata = new SingleMetadataItem(field.FieldName)
				{
					Name = field.DisplayName,
					Value = textBox.Value
				};
			}
			else if (result is TextAreaFieldResult textArea)
			{
				metadata = new SingleMetadataItem(field.FieldName)
				{
					Name = field.DisplayName,
					Value = textArea.Value
				};
			}
			else if (result is UploadFieldResult upload)
			{
				IEnumerable<SingleMetadataItem> uploadValue = upload.Files.Select(v => new SingleMetadataItem("value", null)
				{
					Value = v
				});
				metadata = new CollectionMetadataItem(field.FieldName, uploadValue)
				{
					Name = field.DisplayName,
				};

			}
			else if (result is DropDownFieldResult dropdown)
			{
				metadata = new SingleMetadataItem(field.FieldName)
				{
					Name = field.DisplayName,
					Value = dropdown.Value
				};
			}
			else if (result is GridFieldResult grid)
			{
				// Each row becomes an object item built from its cells. The cast throws if a grid
				// result is paired with a non-grid field.
				metadata = new CollectionMetadataItem
					(
						field.FieldName,
						grid.Rows.Select(r => GetRowMetadata(r, (GridField)field))
					)
				{
					Name = field.DisplayName
				};
			}
			else if (result is CustomDateFieldResult dateCustom)
			{
				// The "d" format renders the current culture's short date pattern. TextValue is
				// used only when no parsed date exists.
				metadata = new SingleMetadataItem(field.FieldName, null)
				{
					Name = field.DisplayName,
					Value = (dateCustom.Value?.ToString("d")) ?? dateCustom.TextValue
				};
			}
			else if (result is DateFieldResult dateField)
			{
				metadata = new SingleMetadataItem(field.FieldName, null)
				{
					Name = field.DisplayName,
					Value = (dateField.Value?.ToString("d")) ?? dateField.TextValue
				};
			}
			else if (result is SignatureFieldResult signature)
			{
				// A signature carries no Value, only its stored path as a "path" attribute.
				metadata = new SingleMetadataItem(field.FieldName, null)
				{
					Name = field.DisplayName,
					Attributes =
					{
						new MetaDataItemAttribute("path", signature.Path)
					}
				};
			}
			else if (result is LookupFieldResult lookup)
			{
				// Without a Values array the lookup is single-valued, and "display" is attached
				// only when DisplayName is non-empty. Otherwise each entry of Values becomes a
				// "value" child.
				if (lookup.Values == null)
				{
					metadata = new SingleMetadataItem(field.FieldName)
					{
						Name = field.DisplayName,
						Value = lookup.Value,
						Attributes =
							(string.IsNullOrEmpty(lookup.DisplayName) ?
							new List<IMetaDataItemAttribute>() :
							new List<IMetaDataItemAttribute>
							{
								new MetaDataItemAttribute("display",lookup.DisplayName)
							})
					};
				}
				else
				{
					metadata = new CollectionMetadataItem(field.FieldName
					, lookup.Values.Select(v => new SingleMetadataItem("value", null) { Value = v })
					)
					{
						Name = field.DisplayName
					};
				}

			}
			else if (result is BrowseFieldResult location)
			{
				// Unlike lookups, the "display" attribute is added here even when the display name
				// is null or empty.
				metadata = new SingleMetadataItem(field.FieldName, null)
				{
					Name = field.DisplayName,
					Value = location.Value,
					Attributes = new List<IMetaDataItemAttribute>
						{
							new MetaDataItemAttribute("display",location.DisplayName)
						}
				};
			}
			else if (result is ConnectorSearchFieldResult connectorSearch)
			{
				metadata = new SingleMetadataItem(field.FieldName, null)
				{
					Name = field.DisplayName,
					Value = connectorSearch.Value,
					Attributes = new List<IMetaDataItemAttribute>
						{
							new MetaDataItemAttribute("display", connectorSearch.DisplayName)
						}
				};
			}
			else if (result is IntegrationFindFieldResult integrationFind)
			{
				metadata = new SingleMetadataItem(field.FieldName, null)
				{
					Name = field.DisplayName,
					Value = integrationFind.Value,
					Attributes = new List<IMetaDataItemAttribute>
							{
								new MetaDataItemAttribute("display", integrationFind.DisplayName)
							}
				};
			}
			else if (result is ConnectorLookupFieldResult connectorLookup)
			{
				metadata = new SingleMetadataItem(field.FieldName, null)
				{
					Name = field.DisplayName,
					Value = connectorLookup.Value,
					Attributes = new List<IMetaDataItemAttribute>
							{
								new MetaDataItemAttribute("display", connectorLookup.Display)
							}
				};
			}
			else if (result is ExistingFieldResult existing)
			{
				// Name is set to the field name here rather than its display name.
				metadata = new SingleMetadataItem(field.FieldName, null)
				{
					Name = field.FieldName,
					Value = existing.Value
				};
			}
			else if (result is UserInfoFieldResult userInfo)
			{
				metadata = new SingleMetadataItem(field.FieldName, null)
				{
					Name = field.FieldName,
					Value = userInfo.Value
				};
			}
			else if (result is PaymentFieldResult payment)
			{
				// The payment result supplies a ready-built item, so its key and name come from
				// Data, not from the field.
				metadata = payment.Data;
			}
			else if (result is UnknownFieldResult unknown)
			{
				// For example, ["x"] gives a single item "x", an empty array gives a single item
				// with a null Value, and ["x","y"] gives a two-item collection.
				if (unknown.Values.Length < 2)
				{
					metadata = new SingleMetadataItem(field.FieldName)
					{
						Value = unknown.Values.FirstOrDefault()
					};
				}
				else
				{
					metadata = new CollectionMetadataItem(field.FieldName
					, unknown.Values.Select(s => new SingleMetadataItem("value", null) { Value = s })
					);
				}
			}
			else if (result is EmptyResult)
			{
				return null;
			}
			else
			{
				// The metadata stays null, so the field is skipped after the warning.
				_logger.Warning("Result type {resultType} is not supported. Skipping metadata", result.GetType().FullName);
			}

			return metadata;
		}

		/// <summary>
		/// Builds a "row" object by mapping every cell result against the grid column with the same
		/// name. SingleOrDefault throws if two columns share that name.
		/// </summary>
		private ObjectMetadataItem GetRowMetadata(GridFieldRow row, GridField field)
		{
			if (row == null)
			{
				throw new ArgumentNullException(nameof(row));
			}

			if (field == null)
			{
				throw new ArgumentNullException(nameof(field));
			}

			ObjectMetadataItem rowMeta = new ObjectMetadataItem("row");
			foreach (IMetaDataItem? cell in row.Columns.Select(result => metadataGenerator(field.Columns.SingleOrDefault(c => c.FieldName == result.Id), result)))
			{
				rowMeta.Add(cell);
			}

			return rowMeta;
		}

		private IEnumerable<IMetaDataItem> extractFields(IEnumerable<Field> fields, IFieldResults results)
		{
			// The fields are materialized once so the separator check and the query below don't
			// enumerate the source twice.
			Field[] array = fields as Field[] ?? fields.ToArray();
			// When any page separator is present, fields come only from the separators' Fields in
			// order, and top-level fields outside separators are ignored. This branch returns a
			// deferred query.
			if (array.OfType<PageSeperator>().Any())
			{
				return from separator in array.OfType<PageSeperator>()
					   from @field in separator.Fields
					   let @value = extractFieldValue(results, @field)
					   where @value != null
					   select @value;
			}

			return (from @field in array
					let @value = extractFieldValue(results, @field)
					where @value != null
					select @value).ToList();
		}

		/// <summary>
		/// If several results share the field's name, the first one wins.
		/// </summary>
		private IMetaDataItem? extractFieldValue(IFieldResults results, Field field)
		{
			IFieldResult? fieldResult = results
				.Where(r => r != null)
				.FirstOrDefault(f => f.Id == field.FieldName);

			return metadataGenerator(field, fieldResult);
		}

		/// <summary>
		/// The logger is tagged with this class as its source context.
		/// </summary>
		private readonly Serilog.ILogger _logger = Serilog.Log.ForContext<FieldResultConverter>();
	}
}
