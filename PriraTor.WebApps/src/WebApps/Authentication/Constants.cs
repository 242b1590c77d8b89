namespace PriraTor.WebApps.Authentication
{
    public static class Constants
    {
        /// <summary>
        /// Claim types of the principals the providers issue (the framework's standard claim URIs),
        /// with the authentication types and roles that go with them.
        /// </summary>
        public static class ClaimTypes
        {
            public const string Username = System.Security.Claims.ClaimTypes.Name;

            public const string NameIdentifier = System.Security.Claims.ClaimTypes.NameIdentifier;

            public const string Email = System.Security.Claims.ClaimTypes.Email;

            public const string Role = System.Security.Claims.ClaimTypes.Role;

            public static class AuthenticationTypes
            {
                public const string LocalUser = "http://ewa.prirator.com.au/security/authenticationTypes/local";

                public const string ApiKey = "http://ewa.prirator.com.au/security/authenticationTypes/api";
            }

            public static class Roles
            {
                public const string Administrator = "http://ewa.prirator.com.au/security/roles/administrator";
            }
        }
    }
}
