// Stand-in for the Autofac.Extras.Quartz package, which no registry here serves: one Quartz scheduler for
// the container, whose jobs are resolved from the container, each run in a lifetime scope of its own.
// Own code, written from the site's calls.
using System.Collections.Concurrent;
using Quartz;
using Quartz.Impl;
using Quartz.Spi;

namespace Autofac.Extras.Quartz
{
    public class QuartzAutofacFactoryModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(context =>
                {
                    var scheduler = new StdSchedulerFactory().GetScheduler().GetAwaiter().GetResult();
                    scheduler.JobFactory = new AutofacJobFactory(context.Resolve<ILifetimeScope>());
                    return scheduler;
                })
                .As<IScheduler>()
                .SingleInstance();
        }
    }

    public class AutofacJobFactory : IJobFactory
    {
        private readonly ILifetimeScope _scope;
        private readonly ConcurrentDictionary<IJob, ILifetimeScope> _jobScopes = new ConcurrentDictionary<IJob, ILifetimeScope>();

        public AutofacJobFactory(ILifetimeScope scope)
        {
            _scope = scope;
        }

        public IJob NewJob(TriggerFiredBundle bundle, IScheduler scheduler)
        {
            var jobScope = _scope.BeginLifetimeScope();
            var job = (IJob)jobScope.Resolve(bundle.JobDetail.JobType);
            _jobScopes[job] = jobScope;
            return job;
        }

        public void ReturnJob(IJob job)
        {
            if (_jobScopes.TryRemove(job, out var jobScope))
                jobScope.Dispose();
        }
    }
}
