/*
 * Returns the local users held in the settings manager's cached settings, copying each one into a
 * new object so that changes a caller makes to the result never touch the cached users. The cached
 * list is read once per request. The order of the result follows the cached list.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Infrastructure.Models;
using WelroMex.Administration;
using WelroMex.Interfaces.Services;
using MediatR;

namespace WelroMex.API.Administration.LocalUsers.Requests.Handlers
{
    public static class GetLocalUsersHandler
    {
        public class Handler : IRequestHandler<GetLocalUsersRequest, List<LocalUser>>
        {
            private readonly IConfigurationService _configurationService;
            private readonly SettingsManager _settingsManager;

            public Handler(IConfigurationService configurationService, SettingsManager settingsManager)
            {
                _configurationService = configurationService;
                _settingsManager = settingsManager;
            }

            public async Task<List<LocalUser>> Handle(GetLocalUsersRequest request, CancellationToken cancellationToken)
            {
                // An empty cached user list yields an empty list, never null.
                var localUsers = new List<LocalUser>();
                foreach (var localUser in _settingsManager.Cached.LocalUsersSettings.Users)
                {
                    // Copies only email and user name, so passwords are never returned.
                    localUsers.Add(new LocalUser
                    {
                        EmailAddress = localUser.EmailAddress, UserName = localUser.UserName
                    });
                }

                return localUsers;
            }
        }
    }
}
