/*
 * MediatR request wrapping the LocalUser to create; its handler answers with a LocalUser for the
 * account.
 */
using PriraTor.WebApps.Administration.Infrastructure.Models;
using MediatR;

namespace WelroMex.API.Administration.LocalUsers.Requests
{
    public class CreateLocalUserRequest : IRequest<LocalUser>
    {
        public CreateLocalUserRequest(LocalUser newUser)
        {
            NewUser = newUser;
        }

        public LocalUser NewUser { get; }
    }
}
