/*
 * A settable implementation of the user search criteria, which callers fill in and hand to a
 * provider's user listing.
 */
namespace PriraTor.WebApps.Authentication
{
    public class UserSearchFilter : IUserSearchFilter
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }

        public string Term { get; set; }

        public string Role { get; set; }

        public int Limit { get; set; }
    }
}
