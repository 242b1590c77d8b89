/*
 * Sends an output item to the runner registered for its concrete type. The item's runtime type
 * closes the generic IOutputItemRunner interface, the container is asked for that service, and its
 * Run is called through reflection. When no runner is registered, the item is skipped with a
 * warning and a completed task is returned.
 */
using System.IO.Abstractions;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using PriraTor.WebApps.Administration.Pages.Forms.Output;
using PriraTor.WebApps.Bundle;
using PriraTor.WebApps.Forms.Output.Items;
using Serilog;

namespace WelroMex.Injection.Pages.Forms
{
    public class AutofacOutputItemRunner : IOutputItemRunner<IOutputItem>
    {
        private readonly IComponentContext _context;
        private readonly ILogger _logger = Log.ForContext<AutofacOutputItemRunner>();

        public AutofacOutputItemRunner(IComponentContext context)
        {
            _context = context;
        }

        public Task Run(DirectoryInfoBase outputDirectory, IOutputItem itemType, IBundle submission, CancellationToken cancellationToken)
        {
            var type = itemType.GetType();
            // The runtime type is used rather than IOutputItem, so the runner looked up is the one
            // registered for the item's concrete class.
            var outputItemHandlerType = typeof(IOutputItemRunner<>).MakeGenericType(type);
            if (_context.TryResolve(outputItemHandlerType, out var service))
            {
                // Because the call goes through Invoke, an exception that Run throws before
                // returning a task arrives wrapped in a TargetInvocationException.
                return (Task)outputItemHandlerType
                             .GetMethod(nameof(IOutputItemRunner<IOutputItem>.Run))
                             .Invoke(service, new object[]
                             {
                                 outputDirectory, itemType, submission, cancellationToken
                             });
            }

            _logger.Warning("Could not find output runner for. {type}", itemType.GetType());
            return Task.CompletedTask;
        }
    }
}
