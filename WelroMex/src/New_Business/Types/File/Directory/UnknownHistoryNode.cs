/*
 * History node for unrecognised actions. It has no timestamp, user or comments, and carries one
 * unknown event that is created by the first instance and then shared by all later instances.
 */
namespace WelroMex.New_Business.Types.File.Directory
{
    using global::System;

    using New_Core.Interfaces.Types.Files.History;

    internal class UnknownHistoryNode : IHistoryNode<IHistoryEvent>
    {
        private static IHistoryEvent _unknown;
        public DateTime? Timestamp { get; }

        public string User { get; }

        public string Comments { get; }

        public IHistoryEvent Event { get; } = _unknown ?? (_unknown = new UnknownHistoryEvent());
    }
}
