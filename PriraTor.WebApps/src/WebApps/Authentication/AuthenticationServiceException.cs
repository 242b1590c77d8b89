using System;

namespace PriraTor.WebApps.Authentication
{
    /// <summary>
    /// The sign-in provider could not be reached or used; the message is shown on the login page.
    /// </summary>
    public class AuthenticationServiceException : Exception
    {
        public AuthenticationServiceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
