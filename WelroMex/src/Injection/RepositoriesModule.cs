/*
 * Pulls in ScannerRepositoryModule so its repositories are registered along with this module.
 */
using Autofac;

namespace WelroMex.Injection
{
    public class RepositoriesModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterModule<ScannerRepositoryModule>();
        }
    }
}
