/*
 * Removes a local user by name from the cached settings and saves them, returning the name that
 * was asked for. Throws when no user matches.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.Administration;
using WelroMex.New_Core.Types;
using WelroMex.Interfaces.Services;
using MediatR;

namespace WelroMex.API.Administration.LocalUsers.Requests.Handlers
{
    public static class DeleteLocalUserHandler
    {
        public class Handler : IRequestHandler<DeleteLocalUserRequest, string>
        {
            private readonly IConfigurationService _configurationService;
            private readonly SettingsManager _settingsManager;

            public Handler(IConfigurationService configurationService, SettingsManager settingsManager)
            {
                _configurationService = configurationService;
                _settingsManager = settingsManager;
            }


            public async Task<string> Handle(DeleteLocalUserRequest request, CancellationToken cancellationToken)
            {
                // The match uses exact string equality, so case matters here, unlike the duplicate
                // check when users are created. Only the first matching user is removed.
                var localUser = _settingsManager.Cached.LocalUsersSettings.Users
                    .FirstOrDefault(u => u.UserName == request.Username);
                if (localUser is null)
                    throw new Exception($"Username {request.Username} does not exists");
                _settingsManager.Cached.LocalUsersSettings.Users.Remove(localUser);
                await _settingsManager.Save();

                return request.Username;
            }
        }
    }
}
