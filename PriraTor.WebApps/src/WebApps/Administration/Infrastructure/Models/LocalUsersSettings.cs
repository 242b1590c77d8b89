/*
 * The local user list: users with a name, password and e-mail address, and named groups whose
 * members are held as strings.
 */
using System.Collections.Generic;

namespace PriraTor.WebApps.Administration.Infrastructure.Models
{
    public class LocalUsersSettings
    {
        public List<LocalUser> Users { get; set; } = new List<LocalUser>();
        public List<LocalGroup> Groups { get; set; } = new List<LocalGroup>();
    }

    public class LocalGroup
    {
        public string Name { get; set; }
        /// <summary>
        /// Starts empty, like both lists above, so members can be added without a null check.
        /// </summary>
        public List<string> Members { get; set; } = new List<string>();
    }

    public class LocalUser
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string EmailAddress { get; set; }
    }
}
