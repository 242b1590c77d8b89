namespace PriraTor.WebApps.Authorization.Agents
{
    /// <summary>
    /// Everyone, signed in or not.
    /// </summary>
    public class GlobalAgent : IAgent
    {
    }
}
