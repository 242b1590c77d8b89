/*
 * Leaf metadata of type "single", describing one value identified by its Id.
 */
using System;
using WelroMex.API.Pages.Shared.Fields.Configuration.Models;
using WelroMex.API.Pages.Shared.Fields.Configuration.Models.Custom;

namespace WelroMex.API.Pages.Shared.Fields.Models
{
	public sealed class SingleMetadataDefinition : MetadataDefinition
	{
		public override string Type => "single";
	}
}
