/*
 * Registers an NLog logger named "Notifications" under that same Autofac name.
 * NotificationsManager is registered as a singleton whose Logger parameter is resolved from that
 * named registration rather than from any unnamed Logger.
 */
using Autofac;
using Autofac.Core;
using WelroMex.Notifications;
using NLog;

namespace WelroMex.Injection
{
    /// <summary>
    ///     Autofac module for the <see cref="NotificationsManager"/>
    /// </summary>
    public class NotificationsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(c => LogManager.GetLogger("Notifications")).Named<Logger>("Notifications");
            builder.RegisterType<NotificationsManager>()
                .WithParameter(ResolvedParameter.ForNamed<Logger>("Notifications"))
                .SingleInstance();
        }
    }
}
