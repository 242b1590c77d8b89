/*
 * Request message asking its handler for the site's custom stylesheet.
 */
using MediatR;

namespace WelroMex.MVC.Partial.Requests
{
    public class GetCustomCssRequest : IRequest<GetCustomCssResponse>
    {
    }
}
