/*
 * MediatR message carrying settings posted to the administrator endpoint; the handler's reply is a
 * settings object.
 */
using WelroMex.API.Administration.GeneralSettings.Models;
using MediatR;

namespace WelroMex.API.Administration.GeneralSettings.Requests
{
    public class SetAdministratorSettingsRequest : IRequest<GeneralAdminSettings>
    {
        public GeneralAdminSettings Settings { get; }

        public SetAdministratorSettingsRequest(GeneralAdminSettings settings)
        {
            Settings = settings;
        }
    }
}
