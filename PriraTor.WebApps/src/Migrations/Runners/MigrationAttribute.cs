using System;

namespace PriraTor.Migrations.Runners
{
    /// <summary>
    /// Names a migration runner and the migration it follows; a null previous id marks the first one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class MigrationAttribute : Attribute
    {
        public MigrationAttribute(string id, string previousId, string description)
        {
            Id = id;
            PreviousId = previousId;
            Description = description;
        }

        public string Id { get; }

        public string PreviousId { get; }

        public string Description { get; }
    }
}
