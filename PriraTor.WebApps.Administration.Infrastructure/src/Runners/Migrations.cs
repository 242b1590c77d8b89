/*
 * Holds the migration id constants used in the Migration attributes.
 */
namespace PriraTor.WebApps.Administration.Infrastructure.Legacy.Migrations.Runners
{
    public struct Migrations
    {
        public const string _000000000000_InitialMigration = "000000000000";
    }
}
