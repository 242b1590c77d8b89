/*
 * Placeholder history node with fixed user and comment text and an empty event; its timestamp is
 * the local time at which the instance was created.
 */
namespace WelroMex.New_Business.Types.File.Directory
{
    using global::System;

    using New_Core.Interfaces.Types.Files.History;

    internal class EmptyHistoryNode : IHistoryNode<IHistoryEvent>
    {
        public DateTime? Timestamp { get; } = DateTime.Now;

        public IHistoryEvent Event { get; } = new EmptyHistoryEvent();
        public string User { get; } = "none";

        public string Comments { get; } = "Comments";
    }
}
