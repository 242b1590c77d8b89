/*
 * Handles the create-key command: it issues a new application key for the current user and returns
 * that key as an ApplicationKeyModel. It also declares a validator that requires a key name on the
 * create request model. The handler reads the caller from the injected principal, not from the
 * command. It turns away anonymous callers before the key service is called.
 */
using System;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using WelroMex.Authentication.ApplicationKeys;
using WelroMex.WebAPI.Models.Account.Applications;
using FluentValidation;
using MediatR;

namespace WelroMex.WebAPI.Commands.Account.Applications
{
    internal class PostCreateApplicationRequestModelValidator : AbstractValidator<PostCreateApplicationRequestModel>
    {
        public PostCreateApplicationRequestModelValidator()
        {
            // FluentValidation's NotEmpty fails on null, on an empty string and on a string of
            // only whitespace, so all three get this message.
            RuleFor(model => model.Name).NotEmpty().WithMessage("Application key name cannot be empty");
        }
    }

    public class CreateApplicationKeyCommandHandler : IRequestHandler<CreateApplicationKeyCommand, ApplicationKeyModel>
    {
        private readonly IPrincipal _user;
        private readonly IApplicationKeyManagerService _applicationKeyService;
        private readonly IMapper _mapper;
        
        public CreateApplicationKeyCommandHandler(IPrincipal user, IApplicationKeyManagerService applicationKeyService)
        {
            _user = user;
            _applicationKeyService = applicationKeyService;
            // Each handler instance builds its own mapper, with a single map from the key
            // interface to the model.
            _mapper = new MapperConfiguration(cfg => cfg.CreateMap<IApplicationKey, ApplicationKeyModel>()).CreateMapper();
        }
        
        public Task<ApplicationKeyModel> Handle(CreateApplicationKeyCommand message, CancellationToken ct)
        {
            // The check runs before Create, so an anonymous caller never causes a key to be made.
            if (!_user.Identity.IsAuthenticated)
            {
                throw new UnauthorizedAccessException();
            }

            var key = _applicationKeyService.Create(_user);
            // Create is synchronous, so the mapped result is wrapped in an already completed task.
            return Task.FromResult(_mapper.Map<ApplicationKeyModel>(key));
        }
    }
}
