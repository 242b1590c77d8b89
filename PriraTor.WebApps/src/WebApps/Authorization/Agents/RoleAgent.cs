namespace PriraTor.WebApps.Authorization.Agents
{
    /// <summary>
    /// The members of a role (a directory or local group, or the administrator role).
    /// </summary>
    public class RoleAgent : IAgent
    {
        public RoleAgent(string roleId)
        {
            RoleId = roleId;
        }

        public string RoleId { get; }
    }
}
