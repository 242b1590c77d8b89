/*
 * Internal models for a find field and its value settings. The field names an integration and
 * holds browse, search and value configurations; the value configuration has a Type, simple by
 * default, next to a Simple key and name pair and a Record setting.
 */
using PriraTor.WebApps.Licensing.Contracts.Exceptions;
using WelroMex.API.Administration.Integrations.Models;
using Newtonsoft.Json;
using System;

namespace WelroMex.API.Administration.Shared.Fields.Models
{
	internal class IntegrationFindField : Field
	{
		public const string TypeId = "integration-find";

		public override string Type => TypeId;

		public bool Mandatory { get; set; }

		public string IntegrationId { get; set; }

		/// <summary>
		/// Re-declares Disabled but reads and writes base.Disabled, so it shares one value with the
		/// base property.
		/// </summary>
		public new bool Disabled { get => base.Disabled; set => base.Disabled = value; }

		public string DefaultView { get; set; }

		public IntegrationBrowseConfiguration Browse { get; set; }

		public IntegrationSearchConfiguration Search { get; set; }

		public IntegrationFindValueConfiguration Value { get; set; }
	}

	internal class IntegrationFindValueConfiguration
	{
		public string Type { get; set; } = "simple";

		public IntegrationFindSimpleValueConfiguration Simple { get; set; }

		public IntegrationFindRecordValueConfiguration Record { get; set; }
	}

	internal class IntegrationFindSimpleValueConfiguration
	{
		/// <summary>
		/// Returns a new instance on each access, so callers can change it without affecting anyone
		/// else.
		/// </summary>
		public static IntegrationFindSimpleValueConfiguration Default => new IntegrationFindSimpleValueConfiguration();

		public string KeyProperty { get; set; }

		public string NameProperty { get; set; }
	}

	internal class IntegrationFindRecordValueConfiguration
	{
		public static IntegrationFindRecordValueConfiguration Default => new IntegrationFindRecordValueConfiguration();

		/// <summary>
		/// A new record setting starts with UseAll true and Format Piped.
		/// </summary>
		public bool UseAll { get; set; } = true;

		public RecordValueFormat Format { get; set; } = RecordValueFormat.Piped;

		public string DisplayProperty { get; set; }

		public string Properties { get; set; }
	}
}
