/*
 * Metadata of type "collection" whose Member describes each element; the display configurations
 * use a single "value" member.
 */
using System;
using WelroMex.API.Pages.Shared.Fields.Configuration.Models;
using WelroMex.API.Pages.Shared.Fields.Configuration.Models.Custom;

namespace WelroMex.API.Pages.Shared.Fields.Models
{
	public sealed class CollectionMetadataDefinition : MetadataDefinition
	{
		public override string Type => "collection";
		public MetadataDefinition Member { get; internal set; }
	}
}
