/*
 * Routes an output configuration to the IOutputStrategy<T> closed over its runtime type. It
 * resolves that strategy from the container and invokes its Run by reflection, returning the
 * resulting task.
 */
using System.Threading.Tasks;
using Autofac;
using PriraTor.WebApps.Forms.Output;

namespace WelroMex.Injection.Pages.Forms
{
    public class AutofacOutputRunner : IOutputStrategy
    {
        private readonly IComponentContext _context;

        public AutofacOutputRunner(IComponentContext context)
        {
            _context = context;
        }

        public Task Run(PriraTor.WebApps.Administration.Pages.Forms.IOutput configuration, OutputStrategyContext context)
        {
            var type = configuration.GetType();
            var outputHandlerType = typeof(IOutputStrategy<>).MakeGenericType(type);
            // Resolve, unlike TryResolve, throws when no strategy is registered for the
            // configuration's type, so an unmatched configuration fails instead of being skipped.
            var service = _context.Resolve(outputHandlerType);
            return (Task)outputHandlerType
                         .GetMethod(nameof(IOutputStrategy<PriraTor.WebApps.Administration.Pages.Forms.IOutput>.Run))
                         .Invoke(service, new object[]
                         {
                             configuration, context
                         });
        }
    }
}
