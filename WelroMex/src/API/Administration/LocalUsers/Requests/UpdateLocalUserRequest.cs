/*
 * MediatR request to change a local user. OriginalUserName locates the stored account, UpdateUser
 * carries the new values, and NewPassword, empty by default, overrides UpdateUser's password when
 * it is set.
 */
using PriraTor.WebApps.Administration.Infrastructure.Models;
using MediatR;

namespace WelroMex.API.Administration.LocalUsers.Requests
{
    public class UpdateLocalUserRequest : IRequest<LocalUser>
    {
        public UpdateLocalUserRequest(LocalUser updateUser, string originalUserName, string newPassword = "")
        {
            UpdateUser = updateUser;
            OriginalUserName = originalUserName;
            NewPassword = newPassword;
        }

        public LocalUser UpdateUser { get; }
        public string OriginalUserName { get; }
        public string NewPassword { get; }
    }
}
