/*
 * Lists local users and local groups; each group names its members by string.
 */
using System.Collections.Generic;

namespace WelroMex.Models.Settings
{
    public class LocalUsersSettings
    {
        /// <summary>
        /// Both lists start empty, so callers can add entries without checking for null.
        /// </summary>
        public LocalUsersSettings()
        {
            Users = new List<LocalUser>();
            Groups = new List<LocalGroup>();
        }

        public List<LocalUser> Users { get; set; }
        public List<LocalGroup> Groups { get; set; }
    }
    public class LocalGroup
    {
        public string Name { get; set; }
        public List<string> Members { get; set; }
    }

    public class LocalUser
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string EmailAddress { get; set; }
    }
}
