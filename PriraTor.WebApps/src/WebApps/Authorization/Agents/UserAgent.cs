namespace PriraTor.WebApps.Authorization.Agents
{
    /// <summary>
    /// One user, named by user id or email address.
    /// </summary>
    public class UserAgent : IAgent
    {
        public UserAgent(string userId)
        {
            UserId = userId;
        }

        public string UserId { get; }
    }
}
