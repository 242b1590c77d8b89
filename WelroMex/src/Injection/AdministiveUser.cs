using System.Security.Principal;
using WelroMex.Models;
using Microsoft.AspNet.Identity;

namespace WelroMex.Injection
{
    /// <summary>
    /// Encapsulation of the admin user  profile, other than that username. This is simply an interface which can add profile information obtained from
    /// another source such as a credential store, without tightly coupling this class to an implementation of that store.
    /// </summary>
    internal class AdministiveUser
    {
        public AdministiveUser(IPrincipal user)
        {
            // The identity's user id becomes the user name; a null user or Identity throws here.
            UserName = user.Identity.GetUserId();

            // The built-in admin account gets a fixed address instead of a lookup.
            if (UserName == "admin")
            {
                // Built-in administration.
                Email = "admin@localhost.ewa";
            }
            else
            {
                Email = Helpers.GetEmailAdressForUser(UserName);
            }
        }

        public bool IsAdministrator => true;
        public string UserName { get; }
        public string Email { get; }
    }
}
