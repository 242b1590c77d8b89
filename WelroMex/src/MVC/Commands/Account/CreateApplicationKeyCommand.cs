/*
 * Handles the command through MediatR. The handler takes the key service and the current
 * principal. It refuses a user who is not signed in, and otherwise asks the key service to create
 * a key for that principal, answering with an empty response model.
 */
using System;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using WelroMex.Authentication.ApplicationKeys;
using WelroMex.MVC.Models.Account;

namespace WelroMex.MVC.Commands.Account
{
    /// <summary>
    /// Gives the current user a new application key, replacing the key the user held.
    /// </summary>
    public class CreateApplicationKeyCommand : IRequest<CreateApplicationTokenResponseModel>
    {
    }

    internal class CreateApplicationKeyCommandHandler : IRequestHandler<CreateApplicationKeyCommand, CreateApplicationTokenResponseModel>
    {
        private readonly IApplicationKeyManagerService _keyService;
        private readonly IPrincipal _user;

        public CreateApplicationKeyCommandHandler(IApplicationKeyManagerService keyService, IPrincipal user)
        {
            _keyService = keyService;
            _user = user;
        }

        public Task<CreateApplicationTokenResponseModel> Handle(CreateApplicationKeyCommand request, CancellationToken cancellationToken)
        {
            // The check comes before Create, so an unauthenticated principal never reaches the key
            // service.
            if (!_user.Identity.IsAuthenticated)
            {
                throw new UnauthorizedAccessException();
            }

            _keyService.Create(_user);
            // The response carries nothing about the new key, so a caller must run
            // UserApplicationsQuery to see it.
            return Task.FromResult(new CreateApplicationTokenResponseModel());
        }
    }
}
