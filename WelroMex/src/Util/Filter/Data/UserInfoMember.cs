/*
 * Exposes a signed-in user's identity as a filter object with two string entries. "username" comes
 * from the NameIdentifier claim and "email" comes from the Email claim.
 */
using System;
using System.Security.Claims;
using System.Security.Principal;

namespace WelroMex.Util.Filter.Data
{
    internal class UserInfoMember : FilterObjectData
    {
        internal const string Username = "username";

        /// <summary>
        /// The identity is read once, here, so later changes to the principal are not reflected.
        /// </summary>
        internal UserInfoMember(string name, IPrincipal user) : base(name)
        {
            AddForPrincipal(user.Identity);
        }

        private void AddForPrincipal(IIdentity user)
        {
            switch (user)
            {
                // Only ClaimsIdentity is supported. A missing claim gives an empty value.
                case ClaimsIdentity ci:
                    // FindFirst takes the first claim of each type, so extra claims of the same
                    // type are ignored.
                    Add(new FilterPrimitive<string>(Username, ci.FindFirst(ClaimTypes.NameIdentifier)?.Value ?? string.Empty));
                    Add(new FilterPrimitive<string>("email", ci.FindFirst(ClaimTypes.Email)?.Value ?? string.Empty));
                    break;
                default:
                    // Any identity that is not a ClaimsIdentity fails when the member is built,
                    // not when a template reads it.
                    throw new ArgumentException("Identity type not supported", nameof(user));
            }
        }
    }
}
