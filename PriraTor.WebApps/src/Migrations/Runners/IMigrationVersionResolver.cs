namespace PriraTor.Migrations.Runners
{
    /// <summary>
    /// Reads and stores the id of the last migration that ran for one component.
    /// </summary>
    public interface IMigrationVersionResolver
    {
        /// <summary>
        /// Null when no version is recorded yet.
        /// </summary>
        string CurrentVersion();

        void Update(string value);
    }
}
