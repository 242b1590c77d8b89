using System.Web.Http;

namespace WelroMex.WebAPI.Filters
{
    /// <summary>
    /// Protects the whole Web API (WebAPIConfig adds it to every action): a caller that no
    /// authentication filter signed in is answered 401, unless the action or its controller is
    /// marked [AllowAnonymous]. Controllers and actions add their own role checks on top.
    /// </summary>
    public class AuthorizationProtectionFilter : AuthorizeAttribute
    {
    }
}
