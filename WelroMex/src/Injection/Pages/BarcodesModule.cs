/*
 * Registers the barcode generator, the coversheet service and the PDF generator, each as one
 * shared instance.
 */
using Autofac;
using PriraTor.WebApps.Barcodes.Apps.Coversheet;
using PriraTor.WebApps.Barcodes.Coversheet;
using PriraTor.WebApps.Barcodes.Generation;

namespace WelroMex.Injection.Pages
{
    public class BarcodesModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<DefaultBarcodeGenerator>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder
                .RegisterType<BarcodeCoversheetService>()
                .AsImplementedInterfaces()
                .SingleInstance();

            // Unlike the two registrations above, which are reachable only through their
            // interfaces, this one uses AsSelf, so consumers must request PdfGenerator itself.
            builder
                .RegisterType<PdfGenerator>()
                .AsSelf()
                .SingleInstance();
        }
    }
}
