/*
 * Fixed history event with id "empty", carried by EmptyHistoryNode.
 */
namespace WelroMex.New_Business.Types.File.Directory
{
    using New_Core.Interfaces.Types.Files.History;

    internal class EmptyHistoryEvent : IHistoryEvent
    {
        public string Id { get; } = "empty";

        public string Name { get; } = "Empty";
    }
}
