/*
 * Builds a FieldConfigurationBase from a platform field. The parameter type is fully qualified to
 * select the platform Field.
 */
using WelroMex.API.Pages.Shared.Fields.Configuration.Models;
using PriraTor.WebApps.Administration.Fields;

namespace WelroMex.API.Pages.Shared.Fields.Configuration
{
    public interface IFieldConfigurationFactory
    {
        FieldConfigurationBase Create(PriraTor.WebApps.Administration.Fields.Field field);
    }
}
