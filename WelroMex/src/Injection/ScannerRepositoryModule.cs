/*
 * Registers the scanner driver, scanner instance and scan session repositories as container-wide
 * singletons. Each can be resolved only by its concrete type. RepositoriesModule loads this
 * module.
 */
using Autofac;
using WelroMex.New_Business.Repositories.Scanner;

namespace WelroMex.Injection
{
    public class ScannerRepositoryModule : Module
    { 
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ScannerDriverRepository>()
                .SingleInstance();
            
            builder.RegisterType<ScannerInstanceRepository>()
                .SingleInstance();
            
            builder.RegisterType<ScanSessionRepository>()
                .SingleInstance();
        }
    }
}
