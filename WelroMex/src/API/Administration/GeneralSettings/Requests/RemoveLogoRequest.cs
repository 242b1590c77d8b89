/*
 * Empty MediatR message asking for the custom logo to be deleted.
 */
using MediatR;

namespace WelroMex.API.Administration.GeneralSettings.Requests
{
    public class RemoveLogoRequest : IRequest<bool>
    {
    }
}
