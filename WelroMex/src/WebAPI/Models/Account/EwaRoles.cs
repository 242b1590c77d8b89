using System.Collections.Generic;
using PriraTor.WebApps.Authentication;

namespace WelroMex.WebAPI.Models.Account
{
    /// <summary>
    /// Short names of the product's own role URIs, as the current-user model lists them.
    /// </summary>
    public static class EwaRoles
    {
        public static readonly IReadOnlyDictionary<string, string> Map = new Dictionary<string, string>
        {
            [Constants.ClaimTypes.Roles.Administrator] = "administrator"
        };
    }
}
