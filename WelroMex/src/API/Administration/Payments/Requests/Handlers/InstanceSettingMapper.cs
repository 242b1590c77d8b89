/*
 * Validates the setting values sent for an instance against a provider's setting template and
 * turns them into the stored setting form. The template drives the walk, and each template entry
 * looks up request values by its id. A missing required value aborts with a 400 whose reason
 * phrase names the setting, a missing optional one is skipped, and duplicates are reduced to the
 * first. Request values whose ids are absent from the template are never looked at, so they are
 * dropped.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using PriraTor.WebApps.Payments;
using PriraTor.WebApps.Payments.Settings;
using WelroMex.API.Administration.Payments.Models;
using Serilog;
using InstanceProviderSetting = PriraTor.WebApps.Administration.Payments.ProviderSetting;

namespace WelroMex.API.Administration.Payments.Requests.Handlers
{
    internal class InstanceSettingMapper
    {
        private static readonly ILogger Logger = Log.ForContext<InstanceSettingMapper>();

        public static InstanceProviderSetting[] MapSettings(IEnumerable<SettingValue> settings, ProviderSetting[] template)
        {
            Logger.Debug("Checking, and mapping settings from template for persistance");
            Logger.Verbose("Template: {@template}", template);
            var rSettings = new List<InstanceProviderSetting>();
            foreach (var setting in template)
            {
                // settings is enumerated once per template entry, so a lazy sequence is
                // re-evaluated each time.
                var matches = settings.Where(s => s.Id == setting.Id).ToList();
                if (matches.Count == 0 && setting.Required)
                {
                    Logger.Error("Required setting {settingId} not provided in request", setting.Id);
                    throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.BadRequest)
                        { ReasonPhrase = $"Missing setting - {setting.Id}" });
                }

                if (matches.Count == 0)
                {
                    Logger.Debug("Optional setting {settingId} not provided in request", setting.Id);
                    continue;
                }

                if (matches.Count > 1)
                {
                    Logger.Warning("Mulitple settings with Id {settingId} provided. Using first provided",
                        setting.Id);
                }

                var value = matches.First().Value;

                // Only secret template entries are stored with Secret true, which is the flag
                // GetInstanceRequestHandler later uses to blank values. A template entry of any
                // type other than these three cases adds nothing.
                switch (setting)
                {
                    case SecretProviderSetting secretSetting:
                        rSettings.Add(new InstanceProviderSetting
                        {
                            Id = secretSetting.Id,
                            Secret = true,
                            Values = value
                        });
                        break;
                    case SelectProviderSetting selectSetting:
                        rSettings.Add(new InstanceProviderSetting
                        {
                            Id = selectSetting.Id,
                            Secret = false,
                            Values = value
                        });
                        break;
                    case TextProviderSetting textSetting:
                        rSettings.Add(new InstanceProviderSetting
                        {
                            Id = textSetting.Id,
                            Secret = false,
                            Values = value
                        });
                        break;
                }
            }

            // For example, template a (required) and b (optional) with request values a, a and c:
            // the duplicate a is logged and the first one stored, b is skipped and c is ignored,
            // giving one entry.
            return rSettings.ToArray();
        }
    }
}
