/*
 * Lists installed modules for page creation, leaving out the module whose id is "QLA", and pairs
 * each one with its license from the license service. For every module it reports the description
 * and names, and whether the module is enabled. It also reports the page allowance, how many pages
 * are already used, whether a new page may be created, and a creation URL formed from the module
 * id followed by "Page".
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.API.Administration.License.Models;
using WelroMex.New_Core.Interfaces.Services;
using MediatR;

namespace WelroMex.API.Administration.AppPages.Requests.Handlers
{
    public static class GetAppPageModulesHandler
    {
        public class Handler : IRequestHandler<GetAppPageModulesRequest, List<ModuleModel>>
        {
            private readonly IModuleService _moduleService;
            private readonly ILicenseService _licenseService;

            public Handler(IModuleService moduleService, ILicenseService licenseService)
            {
                _moduleService = moduleService;
                _licenseService = licenseService;
            }

            public async Task<List<ModuleModel>> Handle(GetAppPageModulesRequest request, CancellationToken cancellationToken)
            {
                // In Creatable, a MaxPages of 0 means no cap. For example, an enabled and licensed
                // module with MaxPages 5 and 3 used gives true, and with 5 used gives false. With
                // MaxPages 0 it gives true at any usage. ToArray fixes the module list before the
                // license lookups, and GetUsedInstances runs twice per module.
                return _moduleService.GetInstalledModules()
                    .Where(m => m.Id != "QLA")
                    .ToArray()
                    .Select(mod => _licenseService.GetModuleLicense(mod))
                    .Select(m => new ModuleModel()
                    {
                        Description = m.Module.Description,
                        FullName = m.Module.FullName,
                        Id = m.Module.Id,
                        ShortName = m.Module.ShortName,
                        License = new ModuleLicenceModel()
                        {
                            Enabled = m.Enabled,
                            Creatable = m.Enabled && m.Licensed && (_licenseService.GetUsedInstances(m.Module) < m.MaxPages || m.MaxPages == 0),
                            Instances = m.MaxPages,
                            Used = _licenseService.GetUsedInstances(m.Module)
                        },
                        CreatePageUrl = m.Module.Id + "Page"
                    })
                    .ToList();
            }
        }
    }
}
