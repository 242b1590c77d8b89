namespace WelroMex.Injection
{
    using System.DirectoryServices.AccountManagement;

    /// <summary>
    /// Encapsulation of an Active Directory role.
    /// </summary>
    internal class ADAuthenticationGroup
    {
        /// <summary>
        /// Service constructor.
        /// </summary>
        /// <param name="groupName"> The group name from records. </param>
        public ADAuthenticationGroup(string groupName)
        {
            // The name is stored as given, with no check for null or empty.
            GroupName = groupName;
        }

        /// <summary>
        /// Service constructor.
        /// </summary>
        /// <param name="principal"></param>
        public ADAuthenticationGroup(GroupPrincipal principal)
        {
            // The principal's Name becomes the group name; a null principal throws here.
            GroupName = principal.Name;
        }

        /// <summary>
        /// The group identification
        /// </summary>
        public string GroupName { get; private set; }
    }
}
