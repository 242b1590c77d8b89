using Autofac;

namespace WelroMex.Injection.Legacy
{
    /// <summary>
    ///     Injection module for legacy repositories
    /// </summary>
    public class LegacyRepositoryModule : Module
    {
        /// <summary>
        /// Registers nothing; loading this module leaves the container unchanged.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
        }
    }
}
