/*
 * Empty MediatR message; the uploaded file travels in the HTTP request.
 */
using MediatR;

namespace WelroMex.API.Administration.GeneralSettings.Requests
{
    public class UploadLogoRequest : IRequest<bool>
    {
    }
}
