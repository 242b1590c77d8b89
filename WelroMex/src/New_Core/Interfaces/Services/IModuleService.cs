/*
 * Returns the modules that are installed.
 */
using System.Collections.Generic;
using WelroMex.New_Core.Interfaces.Types;

namespace WelroMex.New_Core.Interfaces.Services
{
    public interface IModuleService
    {
        IEnumerable<IModule> GetInstalledModules();
    }
}
