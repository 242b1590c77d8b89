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
        /// <param name="groupGroupName"> Name of the group </param>
        public LocalAuthenticationGroup(string groupGroupName)
        {
            GroupName = groupGroupName;
        }

        /// <summary>
        /// The friendly name of this group
        /// </summary>
        public string GroupName { get; }
    }
}
