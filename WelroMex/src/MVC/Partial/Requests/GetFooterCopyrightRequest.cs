using MediatR;

namespace WelroMex.MVC.Partial.Requests
{
    public class GetFooterCopyrightRequest : IRequest<string>
    {
    }
}
