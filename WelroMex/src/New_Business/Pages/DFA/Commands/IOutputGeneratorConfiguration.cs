namespace WelroMex.New_Business.Pages.DFA.Commands
{
    /// <summary>
    /// Base interface for configuration objects used to create instances of <see cref="IOutputGenerator"/>
    /// </summary>
    public interface IOutputGeneratorConfiguration
    {
        /// <summary>
        /// Type tells IOutputGeneratorFactory which generator to build from this configuration.
        /// </summary>
        string Type { get; }
    }
}
