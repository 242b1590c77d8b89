/*
 * Keeps payment provider instances in the list the store exposes, changing that list in place and
 * then saving through the store. Creating an instance gives it a fresh id, updating replaces the
 * entry with the matching id, and deleting only flags the instance, so reads still return deleted
 * ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Serilog;

namespace PriraTor.WebApps.Administration.Payments
{
    /// <summary>
    /// Provider instances kept in the store the site hands in.
    /// </summary>
    public class PaymentProviderInstanceRepository : IPaymentProviderInstanceRepository
    {
        private readonly IPaymentProviderInstanceStore _store;
        private readonly ILogger _logger = Log.ForContext<PaymentProviderInstanceRepository>();

        public PaymentProviderInstanceRepository(IPaymentProviderInstanceStore store)
        {
            _store = store;
        }

        public PaymentProviderInstance Get(Guid id) => _store.Instances.FirstOrDefault(i => i.Id == id);

        public IEnumerable<PaymentProviderInstance> GetAll() => _store.Instances.ToList();

        public async Task<Guid> Create(PaymentProviderInstance instance)
        {
            // Any id already set on the instance is overwritten with a new one.
            instance.Id = Guid.NewGuid();
            _store.Instances.Add(instance);
            await _store.Save();
            _logger.Debug("Payment provider instance {instanceId} stored", instance.Id);
            return instance.Id;
        }

        public async Task Update(PaymentProviderInstance instance)
        {
            // The index found in the copy matches the store's own list, whose entry is then
            // replaced; an unknown id throws rather than adding a new entry.
            var index = _store.Instances.ToList().FindIndex(i => i.Id == instance.Id);
            if (index < 0)
                throw new KeyNotFoundException($"Payment provider instance {instance.Id} does not exist");
            _store.Instances[index] = instance;
            await _store.Save();
        }

        public Task Delete(Guid id)
        {
            var instance = Get(id);
            if (instance == null)
                throw new KeyNotFoundException($"Payment provider instance {id} does not exist");
            // A deleted instance is also disabled, but it stays in the list, so Get still finds
            // it.
            instance.Deleted = true;
            instance.Enabled = false;
            return _store.Save();
        }
    }
}
