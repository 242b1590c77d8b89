using Autofac;
using WelroMex.WebAPI.Controllers.pages;

namespace WelroMex.Injection
{
    /// <summary>
    /// The page helper that the web scanning page delivers its scans with, which no other module
    /// registers.
    /// </summary>
    public class ScanningModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<PageHelper>()
                .AsSelf()
                .SingleInstance();
        }
    }
}
