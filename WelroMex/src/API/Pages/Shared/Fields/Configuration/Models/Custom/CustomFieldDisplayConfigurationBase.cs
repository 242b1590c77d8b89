/*
 * Common base for custom field display settings: required and read-only flags, a full-type-name
 * discriminator, and metadata that subclasses set.
 */
using WelroMex.API.Pages.Shared.Fields.Models;

namespace WelroMex.API.Pages.Shared.Fields.Configuration.Models.Custom
{
	public abstract class CustomFieldDisplayConfigurationBase
	{
		public virtual string Discriminator => GetType().FullName;
		public bool Required { get; set; }
		public bool ReadOnly { get; set; }

		internal MetadataDefinition Metadata { get; set; }
	}
}
