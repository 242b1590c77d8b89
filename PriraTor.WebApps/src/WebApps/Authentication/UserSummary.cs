namespace PriraTor.WebApps.Authentication
{
    /// <summary>
    /// A user as a provider lists it.
    /// </summary>
    public class UserSummary
    {
        public string Id { get; set; }

        public string DisplayName { get; set; }

        public string Email { get; set; }

        public string ServiceType { get; set; }

        /// <summary>
        /// The names of the groups the user belongs to; empty when the provider does not list them.
        /// </summary>
        public string[] Roles { get; set; } = new string[0];
    }
}
