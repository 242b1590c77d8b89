/*
 * Holds what all field configurations share: id from the field name, name from the display name, a
 * description, metadata and a type-name discriminator.
 */
using PriraTor.WebApps.Administration.Fields;
using WelroMex.API.Pages.Shared.Fields.Models;

namespace WelroMex.API.Pages.Shared.Fields.Configuration.Models
{
	public abstract class FieldConfigurationBase
	{
		protected FieldConfigurationBase() { }

		protected FieldConfigurationBase(Field field)
		{
			Id = field.FieldName;
			Name = field.DisplayName;
		}

		public string Id { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		/// <summary>
		/// Stays null in this base unless a subclass overrides it.
		/// </summary>
		public virtual MetadataDefinition Metadata { get; }
		public virtual string Discriminator => GetType().FullName;
	}
}
