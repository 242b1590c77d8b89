using System.Security.Claims;
using System.Security.Principal;

namespace WelroMex.Authentication
{
    /// <summary>
    /// Contains mapping for claims-based conversions.
    /// </summary>
    public static class ClaimConverter
    {
        /// <summary>
        /// Creates a valid <see cref="ClaimsPrincipal"/> from a windows identity.
        /// </summary>
        /// <param name="windows">The authenticated windows identity.</param>
        /// <returns>A claims principal.</returns>
        public static ClaimsPrincipal FromWindows(WindowsIdentity windows)
            => new ClaimsPrincipal(windows);
    }
}
