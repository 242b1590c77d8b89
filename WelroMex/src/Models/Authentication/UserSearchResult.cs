using System.Collections.Generic;

namespace WelroMex.Models.Authentication
{
    /// <summary>
    /// One user found by a directory search, before it is turned into a user summary.
    /// </summary>
    public class UserSearchResult
    {
        public string UserName { get; set; }

        public string DisplayName { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// Names of the groups the user is a member of.
        /// </summary>
        public List<string> Roles { get; set; }
    }
}
