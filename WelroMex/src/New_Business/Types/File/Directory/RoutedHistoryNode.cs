/*
 * History node for a routing action, with timestamp, user and comments settable only within the
 * assembly, and always carrying the shared routed event.
 */
namespace WelroMex.New_Business.Types.File.Directory
{
    using global::System;

    using New_Core.Interfaces.Types.Files.History;

    internal class RoutedHistoryNode : IHistoryNode<RoutedHistoryEvent>
    {
        public DateTime? Timestamp { get; internal set; }

        public string User { get; internal set; }

        public string Comments { get; internal set; }

        public RoutedHistoryEvent Event { get; } = RoutedHistoryEvent.Instance;
    }
}
