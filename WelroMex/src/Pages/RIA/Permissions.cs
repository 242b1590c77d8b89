/*
 * Routing is always allowed. IsManager is never assigned, so it stays false.
 */
using PriraTor.WebApps.Indexing.Services;

namespace WelroMex.Pages.RIA
{
    internal class Permissions : IPermissions
    {
        public bool CanRouteTo => true;

        public bool IsManager { get; }
    }
}
