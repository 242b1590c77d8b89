namespace PriraTor.WebApps.Authentication
{
    /// <summary>
    /// Criteria of a user search; an unset criterion does not restrict the search.
    /// </summary>
    public interface IUserSearchFilter
    {
        string Id { get; }

        string Name { get; }

        string Email { get; }

        /// <summary>
        /// Free text matched against the user's id, name or email.
        /// </summary>
        string Term { get; }

        /// <summary>
        /// The group the users must belong to.
        /// </summary>
        string Role { get; }

        /// <summary>
        /// The most users to return; 0 for the provider's own limit.
        /// </summary>
        int Limit { get; }
    }
}
