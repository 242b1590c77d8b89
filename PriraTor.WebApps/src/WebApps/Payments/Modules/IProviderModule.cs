namespace PriraTor.WebApps.Payments.Modules
{
    /// <summary>
    /// Makes a provider available to the payment service; every provider brings one.
    /// </summary>
    public interface IProviderModule
    {
        IProvider Provider { get; }
    }
}
