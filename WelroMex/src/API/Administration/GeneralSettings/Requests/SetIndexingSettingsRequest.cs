/*
 * MediatR message carrying settings posted to the indexing endpoint; the handler's reply is a
 * settings object.
 */
using WelroMex.API.Administration.GeneralSettings.Models;
using MediatR;

namespace WelroMex.API.Administration.GeneralSettings.Requests
{
    public class SetIndexingSettingsRequest : IRequest<GeneralAdminSettings>
    {
        public GeneralAdminSettings Settings { get; }

        public SetIndexingSettingsRequest(GeneralAdminSettings settings)
        {
            Settings = settings;
        }
    }
}
