using System.Security.Claims;
using System.Security.Principal;

namespace PriraTor.WebApps.Util.Filter.Data
{
    /// <summary>
    /// The user's "username" (NameIdentifier claim) and "email" (Email claim); a missing claim or
    /// an anonymous user gives empty text.
    /// </summary>
    public class UserInfoMember : FilterObjectData
    {
        public const string Username = "username";
        public const string Email = "email";

        public UserInfoMember(string name, IPrincipal user) : base(name)
        {
            var identity = user?.Identity as ClaimsIdentity;
            Add(new FilterPrimitive<string>(Username, identity?.FindFirst(ClaimTypes.NameIdentifier)?.Value ?? string.Empty));
            Add(new FilterPrimitive<string>(Email, identity?.FindFirst(ClaimTypes.Email)?.Value ?? string.Empty));
        }
    }
}
