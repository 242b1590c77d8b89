/*
 * Calls the integration service with an instance's connection settings prepared by
 * connectionSettings, which fills their placeholders, Base64-encodes password values and then
 * applies any per-call overrides. Each call gets a fresh client from client(), defined in the
 * other part of the class. Lookup turns the response status into either values or an exception.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.IntegrationServices.Client;
using PriraTor.WebApps.Integrations.EIS;
using PriraTor.WebApps.Util.Filter;
using PriraTor.WebApps.Util.Filter.Runtime;
using WelroMex.Integrations.Exceptions;

namespace WelroMex.Integrations
{
    /// <summary>
    /// The calls made with an instance's connection settings, their placeholders filled from a
    /// filter context (PriraTor.WebApps.Util.Filter) as IntegrationService does.
    /// </summary>
    public partial class IntegrationsRepository
    {
        /// <summary>
        /// Overrides replace prepared settings by id; the client authorisation travels in the
        /// request beside the settings.
        /// </summary>
        public Task<CheckUserAuthResponse> CheckUserAuth(IIntegrationInstance instance, IFilterContext filter, ClientAuthorisation clientAuthorisation, IDictionary<string, string> connectionSettingsOverrides, CancellationToken ct)
            => client().CheckUserAuthAsync(instance.Type.Id, new CheckUserAuthRequest
            {
                ClientAuthorisation = clientAuthorisation,
                ConnectionSettings = connectionSettings(instance, filter, connectionSettingsOverrides)
            }, null, ct);

        public Task<InteractiveAuthorisationParameters> GetInteractiveAuthorisationParameters(IIntegrationInstance instance, IFilterContext filter, IDictionary<string, string> connectionSettingsOverrides, CancellationToken ct)
            => client().GetInteractiveAuthorisationParametersAsync(instance.Type.Id, new GetInteractiveAuthorisationParametersRequest
            {
                ConnectionSettings = connectionSettings(instance, filter, connectionSettingsOverrides)
            }, null, ct);

        /// <summary>
        /// The values of the instance's (default) lookup; an unauthorised user gets
        /// <see cref="UnauthorisedIntegrationException"/>.
        /// </summary>
        public async Task<IEnumerable<LookupValue>> Lookup(IIntegrationInstance instance, IDictionary<string, string> lookupSettings, CancellationToken ct, IFilterContext filter, ClientAuthorisation clientAuthorisation)
        {
            // lookupSettings must not be null, since each pair is turned into a SettingValue;
            // Lookup applies no connection overrides.
            var response = await client().ExecuteLookupAsync(instance.Type.Id, new LookupRequest
            {
                ClientAuthorisation = clientAuthorisation,
                ConnectionSettings = connectionSettings(instance, filter, null),
                LookupSettings = lookupSettings.Select(kvp => new SettingValue { Id = kvp.Key, Value = kvp.Value }).ToList()
            }, null, null, ct);

            // A Success response with null Values gives an empty sequence; any status other than
            // Success or Unauthorised raises IntergationsServiceErrorException with the service's
            // errors.
            switch (response.StatusCode)
            {
                case LookupResponseStatusCode.Success:
                    return response.Values ?? Enumerable.Empty<LookupValue>();
                case LookupResponseStatusCode.Unauthorised:
                    throw new UnauthorisedIntegrationException(response.Errors);
                default:
                    throw new IntergationsServiceErrorException(response.Errors);
            }
        }

        /// <summary>
        /// Placeholders are filled first, then Password settings Base64-encoded, then the
        /// overrides applied as given.
        /// </summary>
        private static IList<SettingValue> connectionSettings(IIntegrationInstance instance, IFilterContext filter, IDictionary<string, string> overrides)
        {
            // Without a filter context no helper is made, so placeholders are sent unfilled.
            var helper = filter == null ? null : new FilterHelper(filter);
            // ToDictionary throws if two settings share an id; each setting is keyed by its id.
            var values = instance.Connection.Settings.ToDictionary(s => s.Id, s =>
            {
                // Process is async, and this blocks until it completes.
                var value = helper != null && FilterHelper.ContainsFilters(s.Value) ? helper.Process(s.Value).GetAwaiter().GetResult() : s.Value;
                // A null value encodes as an empty string; a password of abc is sent as YWJj.
                return s.Template.SettingEditor == SettingEditor.Password ? System.Convert.ToBase64String(Encoding.Default.GetBytes(value ?? string.Empty)) : value;
            });

            // Overrides come after encoding, so an override for a password setting is sent exactly
            // as given, and an override with an unknown id adds a new setting.
            foreach (var kvp in overrides ?? new Dictionary<string, string>())
            {
                values[kvp.Key] = kvp.Value;
            }

            return values.Select(kvp => new SettingValue { Id = kvp.Key, Value = kvp.Value }).ToList();
        }
    }
}
