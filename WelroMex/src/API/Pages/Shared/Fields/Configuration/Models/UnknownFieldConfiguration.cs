/*
 * Configuration for any field that is not a custom field; carries only id and name, with a fixed
 * discriminator string.
 */
using PriraTor.WebApps.Administration.Fields;

namespace WelroMex.API.Pages.Shared.Fields.Configuration.Models
{
	class UnknownFieldConfiguration : FieldConfigurationBase
	{
		internal UnknownFieldConfiguration(Field field) : base(field) { }
		public UnknownFieldConfiguration() { }
		public override string Discriminator => "UnknownFieldConfiguration";
	}
}
