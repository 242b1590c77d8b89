/*
 * Sets up the ASP.NET application. Startup loads configuration, starts the message bus, runs the
 * static Startup setup, registers Web API and MVC routing, installs Autofac resolvers for both
 * stacks and applies the embedded library licenses. When the application ends, the bus is stopped
 * with a ten-second timeout. When an ASP.NET session ends, the matching session is invalidated
 * through the session service. Web API handlers are swapped for one that carries session state.
 */
using System;
using System.Web;
using System.Web.Hosting;
using System.Web.Http;
using System.Web.Http.Filters;
using System.Web.Mvc;
using System.Web.Routing;
using System.Net.Http;
using System.Reflection;
using Autofac;
using Autofac.Integration.Mvc;
using Autofac.Integration.WebApi;
using PriraTor.WebApps.Administration;
using WelroMex.Injection;
using WelroMex.WebAPI;
using MassTransit;

namespace WelroMex
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            ConfigurationLoader.Build();

            AreaRegistration.RegisterAllAreas();

            System.Web.Helpers.AntiForgeryConfig.UniqueClaimTypeIdentifier =
                System.Security.Claims.ClaimTypes.NameIdentifier;
            System.Web.Helpers.AntiForgeryConfig.SuppressXFrameOptionsHeader = true;

            RouteTable.Routes.RouteExistingFiles = true;

            Resolver.Container.Resolve<IBusControl>().Start();

            // Calling Startup.Configure first triggers Startup's static constructor, so settings
            // loading, migrations and component bootstrapping all finish inside this call, before
            // its license and scheduler steps.
            Startup.Configure();

            GlobalConfiguration.Configure(WebAPIConfig.Register);

            RouteConfig.RegisterRoutes(RouteTable.Routes);

            // MVC and Web API each get their own Autofac resolver over the same container, so
            // controllers of both kinds are built from the same registrations.
            DependencyResolver.SetResolver(new AutofacDependencyResolver(Resolver.Container));
            GlobalConfiguration.Configuration.DependencyResolver = new AutofacWebApiDependencyResolver(Resolver.Container);
            GlobalConfiguration.Configuration.MessageHandlers.Add(new WelroMex.MVC.Filters.LogRequestHandler());

            AsposeLicenses();
            HostingEnvironment.RegisterObject(Resolver.Container.Resolve<Infrastructure.Bus.IndexingShutdownHandler>());
        }

        private static void AsposeLicenses()
        {
            // The license comes from an embedded resource; if the resource is missing, startup
            // stops with a configuration error.
            using (var license = Assembly.GetExecutingAssembly().GetManifestResourceStream("WelroMex.Resources.Aspose.Total.lic"))
            {

                if (license is null)
                {
                    throw new System.Configuration.ConfigurationErrorsException("Failed to configure Aspose licenses");
                }

                new Aspose.BarCode.License().SetLicense(license);
                license.Position = 0; // Licenses can only used once

                new Aspose.Cells.License().SetLicense(license);
                license.Position = 0;

                new Aspose.Words.License().SetLicense(license);
                license.Position = 0;

                new Aspose.Email.License().SetLicense(license);
                license.Position = 0;

                new Aspose.Slides.License().SetLicense(license);
                license.Position = 0;

                // Nothing reads the stream after this last call, so it needs no rewind.
                new Aspose.Pdf.License().SetLicense(license);
            }
        }
        protected void Application_End()
        {
            Resolver.Container.Resolve<IBusControl>().Stop(TimeSpan.FromSeconds(10));
        }

        protected void Session_End(object sender, EventArgs e)
        {
            // The session id is read from ASP.NET session state under this key; if it is absent or
            // not a string, Invalidate receives null.
            var sessionId = Session["ewa-session-id"] as string;
            Resolver.Container.Resolve<WelroMex.Session.ISessionService>().Invalidate(sessionId);
        }

        protected void Session_Start()
        {
        }

        protected void Application_AuthenticateRequest(Object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Web API requests get the session state too (see SessionStateControllerHandler).
        /// </summary>
        protected void Application_PostMapRequestHandler()
        {
            // Only Web API handlers are replaced; MVC and other handlers are left as they are.
            if (Context.Handler is System.Web.Http.WebHost.HttpControllerHandler)
            {
                Context.Handler = new SessionStateControllerHandler(Request.RequestContext.RouteData);
            }
        }
    }


}
