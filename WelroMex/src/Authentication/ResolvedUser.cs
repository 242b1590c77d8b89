/*
 * Pairs a user with a permission as an immutable holder whose two values are set once in the
 * constructor.
 */
using PriraTor.WebApps.Authentication;
using PriraTor.WebApps.Authorization;

namespace WelroMex.Authentication
{
    internal class ResolvedUser
    {
        public ResolvedUser(UserSummary user, IPermission permission)
        {
            User       = user;
            Permission = permission;
        }

        public UserSummary User { get; }
        public IPermission Permission { get; }
    }
}
