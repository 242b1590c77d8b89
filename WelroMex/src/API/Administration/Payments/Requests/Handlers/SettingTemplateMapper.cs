/*
 * Turns provider setting definitions into UI-facing SettingTemplate models. It copies id, name,
 * description and the required flag, and chooses a type descriptor from the setting's runtime
 * class.
 */
using System.Collections.Generic;
using PriraTor.WebApps.Payments;
using PriraTor.WebApps.Payments.Settings;
using WelroMex.API.Administration.Payments.Models;

namespace WelroMex.API.Administration.Payments.Requests.Handlers
{
    internal static class SettingTemplateMapper
    {
        public static IEnumerable<SettingTemplate> Map(IEnumerable<ProviderSetting> configuration)
        {
            // As an iterator method, nothing runs until the result is enumerated, and each
            // enumeration builds new templates.
            foreach (var setting in configuration)
            {
                var template = new SettingTemplate
                {
                    Id = setting.Id,
                    Name = setting.Name,
                    Description = setting.Description,
                    Required = setting.Required
                };

                switch (setting)
                {
                    case SecretProviderSetting sps:
                        template.Type = new SecretSetting();
                        break;
                    // Select settings are always displayed as a dropdown, with the provider's
                    // options passed through unchanged.
                    case SelectProviderSetting spss:
                        template.Type = new SelectSetting
                        {
                            Options = spss.Options,
                            Display = SelectDisplayType.Dropdown
                        };
                        break;
                    case TextProviderSetting ptps:
                        template.Type = new TextSetting();
                        break;
                    // Any setting class not matched above is presented as plain text, the same as
                    // TextProviderSetting.
                    default:
                        template.Type = new TextSetting();
                        break;
                }

                yield return template;
            }
        }
    }
}
