/*
 * Converts administration field definitions into the Vue field models sent to the form client, and
 * later lays stored item metadata over them. For picks a model class by the field's runtime type.
 * AddFieldsToDictionary runs For over a field list and flattens grid columns into the same list.
 * ApplyMetadata then writes existing, default and date-range values into a model that is already
 * built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Fields.Integration;
using WelroMex.Fields;
using WelroMex.Models.Shared;

namespace WelroMex.MVC.Forms.Fields.Vue
{
	public class VueHelper
	{
		public IEnumerable<VueFieldModel> AddFieldsToDictionary(
			IEnumerable<Field> fields,
			IEnumerable<ItemMetaDataField> metadata = null)
		{
			// Fields whose type For does not map come back null and are dropped here.
			var vueFields = fields.Select(field => For(field)).Where(m => m != null).ToList();

			foreach (Field field in fields.Where(f => f is GridField))
			{
				var schema = (field as GridField).Columns;

				foreach (var column in schema.Select(col => For(col)).Where(m => m != null).ToList())
				{
					// Column ids are qualified by the grid's name, so column "qty" in grid
					// "orders" becomes "orders.qty", which keeps them apart from top-level fields.
					column.Id = field.FieldName + "." + column.Id;

					vueFields.Add(column);
				}
			}

			return vueFields;
		}

		/// <summary>
		/// Changes the given model in place according to its runtime type; model types not matched
		/// below are left untouched.
		/// </summary>
		public static void ApplyMetadata(VueFieldModel f, ItemMetaDataField matched)
		{
			switch (f)
			{
				// Existing data
				case VueUserInfoFieldModel uv:
					uv.Value = matched.FieldValue;
					break;
				case VueIntegrationFindFieldModel iv:
					// ExistingValue is created by the find model's own initializer, so it can be
					// written here without a null check.
					iv.ExistingValue.Value = matched.ConnectorExistingValueId;
					iv.ExistingValue.Display = matched.ConnectorExistingValueName;
					break;
				case VueIntegrationLookupFieldModel il:
					// An empty connector id leaves ExistingValue as it was.
					if (!string.IsNullOrEmpty(matched.ConnectorExistingValueId))
					{
						il.ExistingValue = new VueIntegrationLookupExistingFieldModel()
						{
							Key = matched.ConnectorExistingValueId,
							Value = matched.ConnectorExistingValueName
						};
					}
					break;
				case VueLookupFieldModel lv:
					lv.ExistingValue = matched.SelectedValue;
					break;
				case VueCustomFieldModel cv:
					cv.DefaultValue = matched.DefaultValue;

					cv.ExistingValue = matched.SelectedValue;
					break;

				// Dates support three forms of data, existing, default and static range and explicit range
				case VueDateFieldModel dv:
					const string format = "dd/mm/yyyy";

					dv.Format = String.IsNullOrEmpty(dv.Format) ? format : dv.Format;

					// Adapts the format from the java like dd/mm/yyyy into the c# string format dd/MM/yyyy
					var dateFormat = dv.Format.Replace('m', 'M');

					// Compute default value first

					var defaultDate = "";

					var today = DateTimeOffset.UtcNow;

					var todayFormat = today.ToString("O");

					// The stored default is parsed strictly as dd/MM/yyyy in the invariant culture
					// and written back in round-trip "O" form; a value that cannot be parsed
					// leaves the default empty.
					if (!string.IsNullOrEmpty(matched.DefaultValue))
					{
						defaultDate =
							DateTimeOffset.TryParseExact(
								matched.DefaultValue,
								"dd/MM/yyyy",
								CultureInfo.InvariantCulture,
								DateTimeStyles.None,
								out var date)
								? date.ToString("O")
								: defaultDate;
					}

					// DefaultToday replaces any stored default with the current UTC time.
					dv.DefaultValue = dv.DefaultToday ? todayFormat : defaultDate;

					if (string.IsNullOrEmpty(dv.StartDate))
					{
						dv.StartDate = dv.FutureDatesOnly ? DateTimeOffset.UtcNow.ToString("O") : "";
					}

					// A parseable day offset replaces whatever start date was set above; for
					// example "-7" gives seven days before now. A non-integer offset is ignored.
					if (!string.IsNullOrEmpty(dv.StartDateOffset))
					{
						if (int.TryParse(dv.StartDateOffset, out var offset))
						{
							dv.StartDate = DateTimeOffset.UtcNow.AddDays(offset).ToString("O");
						}
					}

					if (string.IsNullOrEmpty(dv.EndDate))
					{
						dv.EndDate = dv.PastDatesOnly ? DateTimeOffset.UtcNow.ToString("O") : "";
					}

					// Same rule for the end date: a parseable offset overrides the PastDatesOnly
					// result.
					if (!string.IsNullOrEmpty(dv.EndDateOffset))
					{
						if (int.TryParse(dv.EndDateOffset, out var endOffset))
						{
							dv.EndDate = DateTimeOffset.UtcNow.AddDays(endOffset).ToString("O");
						}
					}

					var existDate = default(DateTimeOffset);
					// The existing value is parsed with the current culture and shown again in the
					// field's display format; if it cannot be parsed it is passed through as
					// stored.
					if (!string.IsNullOrEmpty(matched.SelectedValue) && DateTimeOffset.TryParse(matched.SelectedValue, out existDate))
					{
						dv.ExistingValue = existDate.ToString(dateFormat);
					}
					else
					{
						dv.ExistingValue = matched.SelectedValue;
					}

					break;
			}
		}

		/// <summary>
		/// Returns null for field types that have no Vue model.
		/// </summary>
		public VueFieldModel For(Field field)
		{
			VueFieldModel model = null;

			switch (field)
			{
				case LookupField l:
					model = new VueLookupFieldModel(l);
					break;
				case IntegrationFindField f:
					model = new VueIntegrationFindFieldModel(f);
					break;
				case DateField d:
					model = new VueDateFieldModel(d);
					break;
				case CustomField c:
					model = new VueCustomFieldModel(c);
					break;
				case ExistingField e:
					// Existing fields reuse the custom model through a CustomField that carries
					// only the properties copied in mapExisting; all its other settings keep
					// CustomField's defaults.
					model = new VueCustomFieldModel(mapExisting(e));
					break;
				case ConnectorLookupField l:
					model = new VueIntegrationLookupFieldModel(l);
					break;
				case PaymentField p:
					model = new VuePaymentFieldModel(p);
					break;
				case ImageField i:
					model = new VueImageFieldModel(i);
					break;
				case UserInfoField ui:
					model = new VueUserInfoFieldModel(ui);
					break;
			}

			return model;
		}

		private CustomField mapExisting(ExistingField existing)
		{
			return new CustomField()
			{
				FieldName = existing.FieldName,
				DisplayName = existing.DisplayName,
				Disabled = existing.Disabled,
				ReadOnly = existing.ReadOnly,
				ValidationRegex = existing.ValidationRegex,
				ValidationRegexMessage = existing.ValidationRegexMessage,
				ValidationMandatory = existing.ValidationMandatory,
				ShowInSummary = existing.ShowInSummary
			};
		}
	}
}
