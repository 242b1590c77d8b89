/*
 * Wraps the sequence of setting templates describing a provider's configurable settings.
 */
using System.Collections.Generic;
using PriraTor.WebApps.Payments;

namespace WelroMex.API.Administration.Payments.Models
{
    public class ProviderTemplateModel
    {
        public IEnumerable<SettingTemplate> Settings { get; set; }
    }
}
