/*
 * For a given module, returns its license and the number of instances in use.
 */
using WelroMex.New_Core.Interfaces.Types;

namespace WelroMex.New_Core.Interfaces.Services
{
   public interface ILicenseService
    {
        IModuleLicense GetModuleLicense(IModule module);
        int GetUsedInstances(IModule module);
    }
}
