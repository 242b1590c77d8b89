/*
 * A driver session's id and whether it is connected, as returned by ILiveDriverSession.Submit.
 */
namespace WelroMex.New_Core.Types.Internal
{
    public interface IDriverSession
    {
        string Id { get; }
        bool Connected { get; }
    }
}
