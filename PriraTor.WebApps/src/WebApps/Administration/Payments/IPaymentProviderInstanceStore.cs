using System.Collections.Generic;
using System.Threading.Tasks;

namespace PriraTor.WebApps.Administration.Payments
{
    /// <summary>
    /// Where the provider instances are kept: the site hands in its settings' instance list and
    /// the way to save the settings.
    /// </summary>
    public interface IPaymentProviderInstanceStore
    {
        IList<PaymentProviderInstance> Instances { get; }

        Task Save();
    }
}
