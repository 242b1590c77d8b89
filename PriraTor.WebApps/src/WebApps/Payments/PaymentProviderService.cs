/*
 * Lists the providers that registered modules bring, and runs charges through provider instances
 * configured by the administrator. A charge looks up the instance in the instance repository,
 * finds its provider by id among the modules, picks the capability by id, builds a ChargeContext
 * from the instance's connection settings and the request's capability settings, and calls the
 * capability. A missing, deleted or disabled instance, an unknown or non-charging capability, a
 * null answer or an exception from the capability each become a declined ChargeResponse rather
 * than an error. Charge then stores every outcome, approved or declined, as a Transaction.
 * GetFieldConfiguration gives the non-secret setting values of an instance and of a capability as
 * JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PriraTor.WebApps.Administration.Payments;
using PriraTor.WebApps.Payments.Charge;
using PriraTor.WebApps.Payments.Modules;
using PriraTor.WebApps.Payments.Settings;
using PriraTor.WebApps.Payments.Transactions;
using Serilog;
using InstanceProviderSetting = PriraTor.WebApps.Administration.Payments.ProviderSetting;

namespace PriraTor.WebApps.Payments
{
    /// <summary>
    /// The providers brought by the registered provider modules, and charges through the
    /// instances the administrator configured.
    /// </summary>
    public partial class PaymentProviderService : IPaymentProviderService
    {
        /// <summary>
        /// Every provider lookup walks these modules in their given order and reads each one's
        /// Provider.
        /// </summary>
        private readonly IEnumerable<IProviderModule> _modules;
        private readonly IPaymentProviderInstanceRepository _instances;
        /// <summary>
        /// Charge writes one transaction here after each capability answer, including declines.
        /// </summary>
        private readonly ITransactionRepository _transactions;
        private readonly ILogger _logger = Log.ForContext<PaymentProviderService>();

        public PaymentProviderService(IEnumerable<IProviderModule> modules,
            IPaymentProviderInstanceRepository instances, ITransactionRepository transactions)
        {
            _modules = modules;
            _instances = instances;
            _transactions = transactions;
        }

        /// <summary>
        /// ToList enumerates the modules once, so callers get a finished list rather than a
        /// deferred query over the modules.
        /// </summary>
        public Task<IEnumerable<IProvider>> GetProviders() =>
            Task.FromResult<IEnumerable<IProvider>>(_modules.Select(m => m.Provider).ToList());

        /// <summary>
        /// Null when no module brings a provider with this id.
        /// </summary>
        public Task<IProvider> GetProvider(string providerId) => Task.FromResult(findProvider(providerId));

        /// <summary>
        /// The null-conditional call gives null, not an empty array, when the provider id is
        /// unknown.
        /// </summary>
        public Task<ProviderSetting[]> GetConnectionSettings(string providerId) =>
            Task.FromResult(findProvider(providerId)?.GetConnectionSettings());

        public JObject GetFieldConfiguration(Guid instanceId, string capabilityId, InstanceProviderSetting[] settings)
        {
            // A missing instance or provider leaves capability null through the null-conditional
            // chain, so all three failures end in the one warning and a null result.
            var instance = _instances.Get(instanceId);
            var provider = findProvider(instance?.ProviderId);
            var capability = provider?.Capabilities.FirstOrDefault(c => c.Id == capabilityId);
            if (capability == null)
            {
                _logger.Warning("Instance {instanceId} has no provider with capability {capabilityId}", instanceId, capabilityId);
                return null;
            }

            // Secret settings are left out of both parts. For example, a Merchant Warrior instance
            // yields merchantUUID, apiKey and environment under "instance", but not apiPassphrase.
            return new JObject
            {
                ["capability"] = capability.Id,
                ["instance"] = publicValues(instance.Settings, provider.GetConnectionSettings()),
                ["settings"] = publicValues(settings, capability.GetCapabilitySettings())
            };
        }

        /// <summary>
        /// The transaction is stored even when the charge is declined, so a disabled instance or a
        /// failing capability still leaves a record with Success false.
        /// </summary>
        public async Task<Transaction> Charge(ChargeRequest request, CancellationToken cancellationToken = default)
        {
            var response = await charge(request, cancellationToken);
            var transaction = new Transaction
            {
                Id = Guid.NewGuid(),
                InstanceId = request.InstanceId,
                Timestamp = DateTimeOffset.UtcNow,
                Charge = request.Charge,
                Source = request.Source ?? new ChargeSource(),
                Response = response
            };

            // Awaited before logging, so the log entry appears only once the transaction is
            // stored.
            await _transactions.Add(transaction);

            _logger.Information("Transaction {transactionId} through instance {instanceId}: success {success}",
                transaction.Id, request.InstanceId, response.Success);

            return transaction;
        }

        private async Task<ChargeResponse> charge(ChargeRequest request, CancellationToken cancellationToken)
        {
            var instance = _instances.Get(request.InstanceId);
            // Deleted or disabled instances are treated as missing, so no capability is ever
            // called for them.
            if (instance == null || instance.Deleted || !instance.Enabled)
            {
                _logger.Warning("Payment provider instance {instanceId} is missing or disabled", request.InstanceId);
                return ChargeResponse.Declined("Payment provider is not available");
            }

            var provider = findProvider(instance.ProviderId);
            var capability = provider?.Capabilities.FirstOrDefault(c => c.Id == request.CapabilityId);
            // A capability that exists but has CanCharge false is refused here as well.
            if (capability == null || !capability.CanCharge)
            {
                _logger.Warning("Provider {providerId} cannot charge through capability {capabilityId}",
                    instance.ProviderId, request.CapabilityId);
                return ChargeResponse.Declined("Payment provider cannot take this payment");
            }

            // Settings become dictionaries keyed by id; byId keeps the first of duplicated ids,
            // drops null ids and turns null values into empty arrays.
            var context = new ChargeContext
            {
                ConnectionSettings = byId(instance.Settings, s => s.Id, s => s.Values),
                CapabilitySettings = byId(request.Settings, s => s.Id, s => s.Values),
                Charge = request.Charge
            };
            // Runs after the settings and the charge are set, so the hook sees an otherwise filled
            // context.
            handOnData(request, context);

            try
            {
                // A null answer becomes a decline because Charge reads response.Success and must
                // store a response in every case.
                return await capability.Charge(context, cancellationToken) ?? ChargeResponse.Declined("No answer from the payment provider");
            }
            catch (Exception e)
            {
                // Any exception, cancellation included, is logged and turned into a decline, so
                // Charge still records the attempt.
                _logger.Error(e, "Charge through instance {instanceId} failed", request.InstanceId);
                return ChargeResponse.Declined("Payment provider failed to take the payment");
            }
        }

        /// <summary>
        /// A partial void method may have no implementation; in that case the compiler drops every
        /// call to it. Here the Metadata part implements it.
        /// </summary>
        partial void handOnData(ChargeRequest request, ChargeContext context);

        /// <summary>
        /// Setting values by id; the first of several with one id counts.
        /// </summary>
        private static IReadOnlyDictionary<string, string[]> byId<T>(IEnumerable<T> settings,
            Func<T, string> id, Func<T, string[]> values) =>
            (settings ?? Enumerable.Empty<T>())
            .Where(s => id(s) != null)
            .GroupBy(id)
            .ToDictionary(g => g.Key, g => values(g.First()) ?? new string[0]);

        /// <summary>
        /// Ids compare with case-sensitive ordinal equality. If two modules bring the same id, the
        /// first in module order wins.
        /// </summary>
        private IProvider findProvider(string providerId) =>
            _modules.Select(m => m.Provider).FirstOrDefault(p => p.Id == providerId);

        /// <summary>
        /// The values of the settings by id, leaving out those marked secret or secret in the template.
        /// </summary>
        private static JObject publicValues(IEnumerable<InstanceProviderSetting> settings, IEnumerable<ProviderSetting> template)
        {
            // A setting is left out if it is flagged Secret itself, or if its id belongs to a
            // SecretProviderSetting in the template.
            var secrets = template.OfType<SecretProviderSetting>().Select(s => s.Id).ToList();
            var values = new JObject();
            foreach (var setting in settings ?? Enumerable.Empty<InstanceProviderSetting>())
            {
                // The ContainsKey check keeps the first setting of a duplicated id, as byId does
                // for charges.
                if (setting.Secret || secrets.Contains(setting.Id) || values.ContainsKey(setting.Id))
                    continue;
                // Exactly one value is written as a plain string. No values, several values or
                // null become an array: null gives [] and two values give ["a","b"].
                values[setting.Id] = setting.Values == null || setting.Values.Length != 1
                    ? (JToken) new JArray(setting.Values ?? new string[0])
                    : setting.Values[0];
            }

            return values;
        }
    }
}
