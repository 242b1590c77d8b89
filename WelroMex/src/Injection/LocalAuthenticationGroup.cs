namespace WelroMex.Injection
{
    using System.DirectoryServices.AccountManagement;

    /// <summary>
    /// Encapsulation of a role.
    /// </summary>
    internal class LocalAuthenticationGroup
    {
        /// <summary>
        /// Service constructor.
        /// </summary>
        /// <param name="groupName"> Name of the group </param>
        public LocalAuthenticationGroup(string groupName)
        {
            // The name is stored exactly as given; null or empty names are not rejected.
            GroupName = groupName;
        }

        /// <summary>
        /// The friendly name of this group
        /// </summary>
        public string GroupName { get; }
    }
}
