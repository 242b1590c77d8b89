/*
 * Carries a form id, a token string and the current principal to the handler that produces a
 * TokenErrorModel.
 */
using System.Security.Principal;
using WelroMex.MVC.Pages.Forms.Models;
using MediatR;

namespace WelroMex.MVC.Pages.Forms.Requests
{
    public class TokenErrorRequest : IRequest<TokenErrorModel>
    {
        public string FormId { get; }

        public string Token { get; }

        public IPrincipal User { get; }

        public TokenErrorRequest(string formId, string token, IPrincipal user)
        {
            FormId = formId;
            Token = token;
            User = user;
        }
    }
}
