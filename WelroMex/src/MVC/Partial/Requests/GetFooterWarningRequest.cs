/*
 * Request message whose handler returns the footer warning text as a string.
 */
using MediatR;

namespace WelroMex.MVC.Partial.Requests
{
    public class GetFooterWarningRequest : IRequest<string>
    {
    }
}
