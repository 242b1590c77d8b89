/*
 * Single shared "routed" history event; the private constructor keeps Instance as the only
 * instance.
 */
namespace WelroMex.New_Business.Types.File.Directory
{
    using New_Core.Interfaces.Types.Files.History;

    internal class RoutedHistoryEvent : IHistoryEvent
    {
        public string Id { get; } = "routed";

        public string Name { get; } = "Routed";

        private RoutedHistoryEvent()
        {
        }

        public static RoutedHistoryEvent Instance { get; } = new RoutedHistoryEvent();
    }
}
