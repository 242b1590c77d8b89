/*
 * Empty MediatR request to save the license; its handler answers with a bool.
 */
using MediatR;

namespace WelroMex.API.Administration.License.Requests
{
    public class SetLicenseRequest : IRequest<bool>
    {
    }
}
