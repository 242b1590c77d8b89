/*
 * Holds the name of the read model connection string setting.
 */
namespace WelroMex.Infrastructure.ReadModel
{
    internal static class ReadModelConstants
    {
        public const string ConnectionStringKey = "readModelConnectionString";
    }
}
