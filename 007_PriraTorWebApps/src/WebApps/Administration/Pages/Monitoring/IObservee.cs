using System;

namespace PriraTor.WebApps.Administration.Pages.Monitoring
{
    /// <summary>
    /// Something a monitoring page watches.
    /// </summary>
    public interface IObservee
    {
        Guid Id { get; }

        string Name { get; }

        bool Enabled { get; }
    }
}
