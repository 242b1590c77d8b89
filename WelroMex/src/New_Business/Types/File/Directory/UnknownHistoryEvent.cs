/*
 * History event for unrecognised actions; its Id is never assigned, so it is null.
 */
namespace WelroMex.New_Business.Types.File.Directory
{
    using New_Core.Interfaces.Types.Files.History;

    internal class UnknownHistoryEvent : IHistoryEvent
    {
        public string Id { get; }

        public string Name { get; } = "Unknown";
    }
}
