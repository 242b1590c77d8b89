/*
 * Turns an optional licensing record into a read-only license view for one module.
 */
using System.Linq;
using PriraTor.WebApps.Licensing;
using WelroMex.New_Core.Interfaces.Types;

namespace WelroMex.New_Core.Types
{
    internal class ModuleLicense : IModuleLicense
    {
        public ModuleLicense(IModule module, PriraTor.WebApps.Licensing.Module lic)
        {
            Module = module;
            // With no licensing record, the module counts as unlicensed and disabled, with zero
            // pages.
            if (lic == null)
            {
                MaxPages = 0;
                Licensed = false;
                Enabled = false;
                return;
            }

            Licensed = true;
            Enabled = lic.Enabled;

            if (lic.Options != null)
            {
                // SingleOrDefault throws if two options share this name, and int.Parse throws on a
                // non-numeric value. A missing option leaves the limit at 0.
                var maxPages = lic.Options.SingleOrDefault(option => option.Name == "MaxPages");
                if (maxPages != null)
                {
                    MaxPages = int.Parse(maxPages.Value);
                }

                var con = lic.Options.SingleOrDefault(option => option.Name == "ConcurrentUsers");
                if (con != null)
                {
                    ConcurrentUsers = int.Parse(con.Value);
                }
            }
        }

        public IModule Module { get; }

        public int MaxPages { get; }
        public int ConcurrentUsers { get; }

        public bool Enabled { get; }

        public bool Licensed { get; }
    }
}
