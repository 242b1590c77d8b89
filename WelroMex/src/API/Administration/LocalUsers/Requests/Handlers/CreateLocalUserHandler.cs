/*
 * Adds a new local user to the cached settings and saves them. The name must not match any
 * existing user, ignoring case. The password is encrypted before storage, and when complexity is
 * enforced it must first pass the complexity rule from UpdateLocalUserHandler. The returned copy
 * carries the name and email but an empty password.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Infrastructure.Models;
using WelroMex.Administration;
using WelroMex.New_Core.Types;
using WelroMex.Interfaces.Services;
using PriraTor.WebApps.Encryption;
using MediatR;

namespace WelroMex.API.Administration.LocalUsers.Requests.Handlers
{
    public static class CreateLocalUserHandler
    {
        public class Handler : IRequestHandler<CreateLocalUserRequest, LocalUser>
        {
            private readonly IConfigurationService _configurationService;
            private readonly SettingsManager _settingsManager;
            private readonly IEncryptionHelper _encryptionHelper;

            public Handler(IConfigurationService configurationService, SettingsManager settingsManager,
                IEncryptionHelper encryptionHelper)
            {
                _encryptionHelper = encryptionHelper;
                _configurationService = configurationService;
                _settingsManager = settingsManager;
            }

            public async Task<LocalUser> Handle(CreateLocalUserRequest request, CancellationToken cancellationToken)
            {
                // The comparison ignores case, so "Admin" is rejected when "admin" exists. This
                // check and every later failure come before the Add, so a rejected request leaves
                // the cached list unchanged.
                if (_settingsManager.Cached.LocalUsersSettings.Users.Any(u =>
                    string.Equals(u.UserName, request.NewUser.UserName, StringComparison.InvariantCultureIgnoreCase)))
                {
                    throw new Exception($"Username {request.NewUser.UserName} already exists");
                }

                var localUser = new LocalUser
                {
                    EmailAddress = request.NewUser.EmailAddress, UserName = request.NewUser.UserName,
                    Password = request.NewUser.Password
                };

                // At this point localUser.Password still holds the plain password from the
                // request. It is passed both as the password and inside the user object, which the
                // complexity check receives.
                localUser.Password = CreateLocalUserPassword(localUser, localUser.Password);

                _settingsManager.Cached.LocalUsersSettings.Users.Add(localUser);
                await _settingsManager.Save();

                // A fresh object is returned so the encrypted password stored in settings is not
                // sent back.
                return new LocalUser
                {
                    EmailAddress = localUser.EmailAddress, UserName = localUser.UserName, Password = ""
                };
            }
            
            private string CreateLocalUserPassword(LocalUser userToUpdate, string newPassword)
            {
                if (_settingsManager.Cached.AuthenticationSettings.EnforcePasswordComplexity)
                {
                    if (UpdateLocalUserHandler.IsValidComplexPassword(newPassword, userToUpdate))
                        return _encryptionHelper.Encrypt(newPassword);
                    
                    throw new Exception("The new password does not meet the security requirements.");
                }

                return _encryptionHelper.Encrypt(newPassword);
            }
        }
    }
}
