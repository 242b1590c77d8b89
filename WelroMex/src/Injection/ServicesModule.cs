/*
 * Registers the application's services with Autofac. Most are single instances bound to one
 * interface each, while the metadata strategy and the page locators get a new instance per
 * resolve. A singleton list of page service actions is built from the container's own
 * registrations when it is first resolved. The license manager is handed a stream read from an
 * embedded resource. Where two registrations expose the same interface, the later one is the
 * default for a plain resolve.
 */
using Autofac;
using PriraTor.WebApps.Administration.Infrastructure.Models.Pages;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Forms;
using PriraTor.WebApps.Capture.Devices;
using PriraTor.WebApps.Integrations.EIS;
using PriraTor.WebApps.Licensing;
using WelroMex.Administration.ScanProfiles;
using WelroMex.Authentication.ApplicationKeys;
using WelroMex.Integrations;
using WelroMex.Interfaces.Services;
using WelroMex.New_Business.Services;
using WelroMex.New_Business.Services.Legacy;
using WelroMex.New_Business.Services.Metadata;
using WelroMex.New_Core.Interfaces.Services;
using WelroMex.Pages;
using WelroMex.Session;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelroMex.Injection
{
    public class ServicesModule : Autofac.Module
    {
        /// <summary>
        /// Services registered with SingleInstance are one object for the container's whole life,
        /// so any state they hold is shared by every request and thread.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<LegacyPageService>()
                .As<IPageService>()
                .SingleInstance();

            builder.RegisterType<ResolvingPageCloner>()
                .As<IPageCloner>()
                .SingleInstance();

            builder.RegisterType<LegacyScanProfileService>()
                .As<IScanProfileService>()
                .SingleInstance();

            builder.RegisterType<LegacyLicenseService>()
                .As<ILicenseService>()
                .SingleInstance();

            builder.RegisterType<LegacyModuleService>()
                .As<IModuleService>()
                .SingleInstance();

            // The TypedParameter fills whichever constructor parameter has type string with this
            // app-relative path; that value is not resolved from the container.
            builder.RegisterType<CaptureDeviceService>()
                .WithParameter(new TypedParameter(typeof(string), "~/App_Data/_internal/devices.xml"))
                .As<ICaptureDevicesService>()
                .SingleInstance();

            builder.RegisterType<LegacyConfigurationService>()
                .As<IConfigurationService>()
                .SingleInstance();

            builder.RegisterType<JsonExportService>()
                .As<IExportService>()
                .SingleInstance();

            // A singleton cache means session data is kept for the whole app, across requests.
            builder.RegisterType<CachedSessionService>()
                .As<ISessionService>()
                .SingleInstance();
            
            builder.RegisterType<IntegrationService>()
                .As<IIntegrationService>()
                .SingleInstance();

            builder.RegisterType<ScannerService>()
                .As<IScannerService>()
                .SingleInstance();

            // Uploads are kept in memory only and are lost when the app pool restarts.
            builder.RegisterType<MemoryUploadsRepository>()
                .As<IUploadsRepository>()
                .SingleInstance();
            
            // Exposed by every interface BarcodeService implements rather than by one chosen
            // interface, and not by its own class.
            builder.RegisterType<BarcodeService>()
                .AsImplementedInterfaces()
                .SingleInstance();

            builder.RegisterType<SmtpService>()
                .As<ISmtpService>()
                .SingleInstance();

            builder.RegisterType<WelroMex.Authentication.ApplicationKeys.BasicApplicationKeyManagerService>()
	            .AsImplementedInterfaces()
	            .SingleInstance();
            
            // Unlike the services above, the locators and strategies are not given a lifetime, so
            // each resolve creates a new instance.
            builder.RegisterType<XmlMetadataReaderStrategy>()
	            .AsImplementedInterfaces();

            // Also exposed under the Administration IPageLocator<IPage> interface, as well as
            // every interface it implements.
            builder.RegisterType<FormsPageLocator>()
                .AsImplementedInterfaces()
                .As<IPageLocator<PriraTor.WebApps.Administration.Pages.IPage>>();
            
            builder.RegisterType<ServicePageLocator>()
	            .AsImplementedInterfaces();

            builder.RegisterType<PageLocator>()
	            .AsImplementedInterfaces();

            ResolveServiceActions(builder);

            // The resource stream is opened once, when Load runs, not when the manager is
            // resolved. GetManifestResourceStream returns null if no resource has that name, and
            // that null would then be the parameter value.
            builder.RegisterType<LicenseManager>()
                .As<ILicenseManager>()
                .WithParameter(TypedParameter.From(ThisAssembly.GetManifestResourceStream("WelroMex.Licensing.key.public")))
                .SingleInstance();
        }

        /// <summary>
        /// The delegate runs only when the list is first resolved, which is after the container is
        /// built, so action types registered by any module loaded into the same builder are found.
        /// SingleInstance then keeps that one sequence object.
        /// </summary>
        private void ResolveServiceActions(ContainerBuilder builder)
        {
            // Builds the list from every registration whose type implements
            // IPageServiceActions<IAppPage>, resolving each one by its concrete type.
            builder.Register<IEnumerable<IPageServiceActions<IAppPage>>>(c =>
            {
                var ctx = c.Resolve<IComponentContext>();
                // Matching uses each registration's LimitType, so a registered class counts if it
                // is assignable to IPageServiceActions<IAppPage>. Each match is then resolved with
                // its own registered lifetime, new or shared.
                var registrations = c.ComponentRegistry.Registrations
                    .Where(r => r.Activator.LimitType.IsAssignableTo<IPageServiceActions<IAppPage>>())
                    .Select(a => a.Activator.LimitType);

                // The sequence is lazy, so each enumeration resolves the actions again from the
                // captured context.
                return registrations.Select(r => (IPageServiceActions<IAppPage>) ctx.Resolve(r));
            }).SingleInstance();
        }
    }
}
