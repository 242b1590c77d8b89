/*
 * Supplies one shared history event for creation, with a fixed id and display name.
 */
namespace WelroMex.New_Core.Interfaces.Types.Files.History
{
    internal class CreatedHistoryEvent : IHistoryEvent
    {
        /// <summary>
        /// Private, so Instance stays the only object of this type.
        /// </summary>
        private CreatedHistoryEvent() { }
        public string Id => "created";
        public string Name => "Created";
        public static CreatedHistoryEvent Instance { get; } = new CreatedHistoryEvent();
    }
}
