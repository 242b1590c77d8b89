using Autofac;
using WelroMex.WebAPI.Controllers.pages;

namespace WelroMex.Injection
{
    /// <summary>
    /// Scanning from the browser: the page helper that the web scanning page delivers its scans with
    /// (ServicesModule registers the scanner service and the scan profiles).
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
