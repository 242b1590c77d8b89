/*
 * Lists every integration instance. The parameterless query reaches this handler through MediatR,
 * and the handler reads all instances from the integration service. It maps each one into an
 * IntegrationInstance with a nested IntegrationType. The controller returns this result directly
 * and also filters it by Id for single-instance requests.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.API.Administration.Integrations.Models;
using PriraTor.WebApps.Integrations.EIS;
using MediatR;

/**
 * Fetches the entire list of integration instances.
 *
 * Example request
 * GET /administration/integrations/instances
 */
namespace WelroMex.API.Administration.Integrations.Query
{
    public class GetIntegrationsQuery : IRequest<IntegrationInstance[]>
    {
        public GetIntegrationsQuery()
        {
        }
    }
    
    public class GetIntegrationsQueryHandler : IRequestHandler<GetIntegrationsQuery, IntegrationInstance[]>
    {
        private readonly IIntegrationService _service;

        public GetIntegrationsQueryHandler(IIntegrationService service)
        {
            _service = service;
        }

        public async Task<IntegrationInstance[]> Handle(GetIntegrationsQuery request, CancellationToken cancellationToken)
        {
            // Each instance needs a non-null Type, since six of its members are read. For example,
            // a type with DisplayName "Docs", Browsable true and Searchable false yields Type.Name
            // "Docs", Browse true and Search false. ToArray runs the mapping once, eagerly, and no
            // instances gives an empty array.
            var instances = (await _service.GetInstances(cancellationToken))
                .Select(i =>
                {
                    return new IntegrationInstance
                    {
                        Id = i.Id,
                        Name = i.Name,
                        Description = i.Description,
                        Type = new IntegrationType
                        {
                            Id = i.Type.Id,
                            Name = i.Type.DisplayName,
                            Browse = i.Type.Browsable,
                            Lookup = i.Type.Lookupable,
                            Upload = i.Type.Uploadable,
                            Search = i.Type.Searchable
                        }
                    };
                })
                .ToArray();
        
            return instances;
        }
    }
}
