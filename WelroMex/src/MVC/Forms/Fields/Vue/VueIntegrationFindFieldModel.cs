/*
 * Describes an integration find field for the client. It records which integration to query,
 * whether the field opens in browse or search view, the browse and search settings, how a chosen
 * record is stored and displayed, and each placeholder name its settings reference. The
 * constructor builds all of this from the IntegrationFindField, and ApplyMetadata fills
 * ExistingValue afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using PriraTor.WebApps.Administration.Fields.Integration;
using WelroMex.Fields;
using Newtonsoft.Json;

namespace WelroMex.MVC.Forms.Fields.Vue
{
	[DataContract]
	internal class VueIntegrationFindFieldModel : VueFieldModel
	{
		public VueIntegrationFindFieldModel(IntegrationFindField field)
			: base(field)
		{
			IntegrationId = field.IntegrationId;
			Required = field.ValidationMandatory;
			// Without an explicit default view, an enabled browse mode is chosen over search.
			DefaultView = field.DefaultView ?? (field.Browse.Enabled ? "browse" : "search");
			// Distinct removes placeholders that appear in more than one setting.
			Placeholders = getAllPlaceholders(field).Distinct().ToArray();

			// A disabled browse or search section leaves its property null.
			if (field.Browse.Enabled)
			{
				Browse = new VueBrowseConfiguration(field.Browse);
			}

			if (field.Search.Enabled)
			{
				Search = new VueSearchConfiguration(field.Search);
			}

			// RecordFormat is set only for "record" values. RecordColumns is null when all record
			// properties are used or no record is configured. Display column names that are null
			// or empty are dropped.
			Value = new VueFindValueConfiguration()
			{
				RecordFormat = field.Value?.Type == "record" ? getRecordFormat(field.Value.Record.Format) : null,
				RecordColumns = (field.Value?.Record?.UseAll ?? true) ? null : field.Value.Record.Properties,
				ValueColumn = field.Value?.Simple?.Key,
				DisplayColumns = field.Value?.Type == "simple"
					? field.Value?.Simple?.Display?.Where(s => !string.IsNullOrEmpty(s)).ToArray()
					: field.Value?.Record?.Display?.Where(s => !string.IsNullOrEmpty(s)).ToArray()
			};
		}

		/// <summary>
		/// Yields placeholders lazily, in this order: browse settings, the browse default
		/// container, search settings, then search default-constraint placeholders. Duplicates are
		/// left for the caller to remove.
		/// </summary>
		private IEnumerable<string> getAllPlaceholders(IntegrationFindField field)
		{
			foreach (var setting in field.Browse?.Settings ?? Enumerable.Empty<SavedSetting>())
			{
				foreach (var placeholder in setting.Value.GetPlaceholdersInString())
				{
					yield return placeholder;
				}
			}

			foreach (var placeholder in (field.Browse?.DefaultContainer).GetPlaceholdersInString())
			{
				yield return placeholder;
			}

			foreach (var setting in field.Search?.Settings ?? Enumerable.Empty<SavedSetting>())
			{
				foreach (var placeholder in setting.Value.GetPlaceholdersInString())
				{
					yield return placeholder;
				}
			}

			foreach (var constraint in field.Search?.Display?.DefaultConstraints?.Constraints ?? Enumerable.Empty<DefaultConstraint>())
			{
				foreach (var placeholder in constraint.Placeholder.GetPlaceholdersInString())
				{
					yield return placeholder;
				}
			}
		}

		[DataMember(Name = "placeholders")]
		public string[] Placeholders { get; set; }

		private string getRecordFormat(RecordValueFormat recordFormat)
		{
			switch (recordFormat)
			{
				case RecordValueFormat.Turbo:
					return "kfi";
				case RecordValueFormat.Piped:
					return "piped";
				default:
					// Any format other than the two listed raises ArgumentOutOfRangeException,
					// which makes the constructor fail.
					throw new System.ArgumentOutOfRangeException(nameof(recordFormat), recordFormat, null);
			}
		}

		[DataMember(Name = "integrationId")]
		public string IntegrationId { get; }

		[DataMember(Name = "required")]
		public bool Required { get; private set; }

		[DataMember(Name = "default")]
		public string DefaultView { get; private set; }

		/// <summary>
		/// Starts as an empty instance so ApplyMetadata can set its fields without creating it.
		/// </summary>
		[DataMember(Name = "existingValue")]
		public VueFindExistingValueModel ExistingValue { get; private set; } = new VueFindExistingValueModel();

		[DataMember(Name = "browse")]
		public VueBrowseConfiguration Browse { get; private set; }

		[DataMember(Name = "search")]
		public VueSearchConfiguration Search { get; private set; }

		[DataMember(Name = "value")]
		public VueFindValueConfiguration Value { get; private set; }

		public override string Type
		{
			get { return "find"; }
		}
	}
}
