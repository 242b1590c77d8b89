/*
 * Registers the Scheduler as one shared instance, the Quartz Autofac integration that supplies
 * IScheduler and resolves jobs from the container, and two job types.
 */
using Autofac;
using Autofac.Extras.Quartz;

namespace WelroMex.Infrastructure.Scheduler
{
    public class SchedulerModule : Module
    {
        protected override void Load(ContainerBuilder cb)
        {
            cb.RegisterType<Scheduler>()
                .AsSelf()
                .SingleInstance();

            cb.RegisterModule(new QuartzAutofacFactoryModule());

            cb.RegisterType<IndexingQueueWatcher>().InstancePerLifetimeScope();
            // A new ThumbnailRendering is built on every resolve, while IndexingQueueWatcher is
            // shared within a lifetime scope.
            cb.RegisterType<ThumbnailRendering>()
              .AsSelf()
              .InstancePerDependency();
        }
    }
}
