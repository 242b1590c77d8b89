/*
 * Abstract base of every field model. Each subclass returns its TypeId from Type, JSON for Field
 * values goes through FieldModelTypeFactory, and IntegrationSearchField and CustomField are listed
 * as known types.
 */
using System;
using System.Runtime.Serialization;
using WelroMex.API.Administration.Shared.Fields.Converters;
using Newtonsoft.Json;

namespace WelroMex.API.Administration.Shared.Fields.Models
{
	[KnownType(typeof(IntegrationSearchField))]
	[KnownType(typeof(CustomField))]
	[JsonConverter(typeof(FieldModelTypeFactory))]
	public abstract class Field
	{
		public abstract string Type { get; }

		public string Name { get; set; }

		public string Id { get; set; }

		[Obsolete("To be replaced with metadata configuration for summary views")]
		public bool ShowInSummary { get; set; }

		public bool Disabled { get; set; }
	}
}
