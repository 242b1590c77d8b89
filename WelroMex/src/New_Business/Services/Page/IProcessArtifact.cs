/*
 * Identifies a process artifact by its id.
 */
namespace WelroMex.New_Business.Services.Page
{
    public interface IProcessArtifact
    {
        string Id { get; }
    }
}
