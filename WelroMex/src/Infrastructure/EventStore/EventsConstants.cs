/*
 * Holds the configuration key for the event store connection string, and the event store's schema
 * name.
 */
namespace WelroMex.Infrastructure.EventStore
{
    public static class EventsConstants
    {
        public const string ConnectionStringKey = "eventStoreConnectionString";
        public const string SchemaName = "EventStore";
    }
}
