/*
 * Metadata of type "object" grouping member definitions, so entries can nest single, collection or
 * further object definitions.
 */
using System;
using WelroMex.API.Pages.Shared.Fields.Configuration.Models;
using WelroMex.API.Pages.Shared.Fields.Configuration.Models.Custom;

namespace WelroMex.API.Pages.Shared.Fields.Models
{
	public sealed class ObjectMetadataDefinition : MetadataDefinition
	{
		public override string Type => "object";
		public MetadataDefinition[] Members { get; set; }
	}
}
