/*
 * Registers discriminator keys for JSON conversion of field configurations: "unknown" for
 * UnknownFieldConfiguration and "custom" for CustomFieldConfiguration.
 */
using WelroMex.API.Pages.Shared.Fields.Configuration.Models.Custom;
using WelroMex.Util.Serialization.Json;

namespace WelroMex.API.Pages.Shared.Fields.Configuration.Models
{
	public class FieldConfigurationConverter : DiscriminatorConverter<FieldConfigurationBase>
	{
		public FieldConfigurationConverter()
			: base(null)
		{
			AddMap<UnknownFieldConfiguration>("unknown");
			AddMap<CustomFieldConfiguration>("custom");
		}
	}
}
