using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PriraTor.WebApps.Administration.Payments
{
    public interface IPaymentProviderInstanceRepository
    {
        /// <summary>
        /// The instance with the id, deleted or not; null when there is none.
        /// </summary>
        PaymentProviderInstance Get(Guid id);

        /// <summary>
        /// Every instance, deleted ones included.
        /// </summary>
        IEnumerable<PaymentProviderInstance> GetAll();

        /// <summary>
        /// Stores a new instance under a new id and returns that id.
        /// </summary>
        Task<Guid> Create(PaymentProviderInstance instance);

        Task Update(PaymentProviderInstance instance);

        /// <summary>
        /// Marks the instance deleted at once; the returned task completes when that is saved.
        /// </summary>
        Task Delete(Guid id);
    }
}
