/*
 * Request carrying a page id, answered with a single string.
 */
using MediatR;

namespace WelroMex.MVC.Pages.Requests
{
    public class GetAppPageRedirectionRequest : IRequest<string>
    {
        public string Id { get; }

        public GetAppPageRedirectionRequest(string id)
        {
            Id = id;
        }
    }
}
