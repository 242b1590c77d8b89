/*
 * A MediatR request with no parameters, whose response type adds nothing to DataResponse.
 */
using MediatR;

namespace WelroMex.MVC.Partial.Requests
{
    public class GetLogoImageRequest : IRequest<GetLogoImageResponse>
    {
    }

    public class GetLogoImageResponse : DataResponse
    {
    }
}
