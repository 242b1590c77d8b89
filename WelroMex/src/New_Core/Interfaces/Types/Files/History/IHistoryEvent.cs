/*
 * A history event type identified by id and name.
 */
namespace WelroMex.New_Core.Interfaces.Types.Files.History
{
    public interface IHistoryEvent
    {
        string Id { get; }
        string Name { get; }
    }
}
