namespace PriraTor.WebApps.Administration.Infrastructure.Models.Shared
{
    /// <summary>
    /// A grant or denial for one agent (a user or a role, by Type).
    /// </summary>
    public class Permission
    {
        public bool Allow { get; set; }

        /// <summary>
        /// "user" or "role".
        /// </summary>
        public string Type { get; set; }

        public string Name { get; set; }

        public string Agent { get; set; }
    }
}
