/*
 * Lists the application keys that belong to the current user. The command has no parameters, so
 * the owner comes from the injected principal. The handler keeps only the keys whose User equals
 * the identity name and maps them to an array of models.
 */
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using WelroMex.Authentication.ApplicationKeys;
using WelroMex.WebAPI.Models.Account.Applications;
using MediatR;

namespace WelroMex.WebAPI.Commands.Account.Applications
{
    public class GetApplicationKeysCommand : IRequest<ApplicationKeyModel[]>
    {
        
    }

    public class GetApplicationKeysCommandHandler : IRequestHandler<GetApplicationKeysCommand, ApplicationKeyModel[]>
    {
        private readonly IApplicationKeyManagerService _keyService;
        private readonly IPrincipal _user;
        private IMapper _mapper;

        public GetApplicationKeysCommandHandler(IApplicationKeyManagerService keyService, IPrincipal user)
        {
            _keyService = keyService;
            _user = user;
            
            _mapper = new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<IApplicationKey, ApplicationKeyModel>();
            }).CreateMapper();
        }
        
        public Task<ApplicationKeyModel[]> Handle(GetApplicationKeysCommand message, CancellationToken ct)
        {
            // Where is lazy, so the filter runs while the mapper enumerates it. When no key
            // matches, the result is an empty array, not null.
            var keys = _keyService.GetKeys().Where(k => k.User == _user.Identity.Name);
            return Task.FromResult(_mapper.Map<ApplicationKeyModel[]>(keys));
        }
    }
}
