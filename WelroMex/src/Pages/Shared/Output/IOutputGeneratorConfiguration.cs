/*
 * Output generator configuration that exposes only its Type string.
 */
namespace WelroMex.Pages.Shared.Output
{
    public interface IOutputGeneratorConfiguration
    {
        string Type { get; }
    }
}
