/*
 * Empty MediatR message that asks for the current general settings.
 */
using WelroMex.API.Administration.GeneralSettings.Models;
using MediatR;

namespace WelroMex.API.Administration.GeneralSettings.Requests
{
    public class GetGeneralSettingsRequest : IRequest<GeneralAdminSettings>
    {
      
    }
}
