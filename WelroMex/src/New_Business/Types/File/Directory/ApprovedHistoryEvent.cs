/*
 * A single shared object describing the approved history event by a fixed id and display name. The
 * private constructor leaves Instance as the only instance.
 */
namespace WelroMex.New_Business.Types.File.Directory
{
    internal class ApprovedHistoryEvent
    {
        public string Id { get; } = "approved";
        public string Name { get; } = "Approved";
    
        private ApprovedHistoryEvent()
        {
        }

        public static ApprovedHistoryEvent Instance { get; } = new ApprovedHistoryEvent();
    }
}
