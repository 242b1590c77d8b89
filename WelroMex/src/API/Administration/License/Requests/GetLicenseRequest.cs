/*
 * Empty MediatR request; its handler answers with a LicenseModel.
 */
using WelroMex.API.Administration.License.Models;
using MediatR;

namespace WelroMex.API.Administration.License.Requests
{
    public class GetLicenseRequest : IRequest<LicenseModel>
    {
    }
}
