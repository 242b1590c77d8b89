using System;

namespace PriraTor.WebApps.Integrations.PriraTor
{
    /// <summary>
    /// The route files go to: by id on one instance, or by name, which is what a pool's members
    /// share.
    /// </summary>
    public class TargetRoute
    {
        public Guid Id { get; set; }

        public string Name { get; set; }
    }
}
