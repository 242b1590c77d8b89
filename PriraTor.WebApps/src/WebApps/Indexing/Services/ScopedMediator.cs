using System.Threading;
using System.Threading.Tasks;
using Autofac;
using MediatR;

namespace PriraTor.WebApps.Indexing.Services
{
    /// <summary>
    /// A mediator for long-lived services: each request and notification is handled in a lifetime
    /// scope of its own, so handlers never outlive (or share) the scope they were resolved in.
    /// </summary>
    public class ScopedMediator : IMediator
    {
        private readonly ILifetimeScope _scope;

        public ScopedMediator(ILifetimeScope scope)
        {
            _scope = scope;
        }

        public async Task<TResponse> Send<TResponse>(IRequest<TResponse> request, CancellationToken cancellationToken = default)
        {
            using (var scope = _scope.BeginLifetimeScope())
                return await scope.Resolve<IMediator>().Send(request, cancellationToken);
        }

        public async Task<object> Send(object request, CancellationToken cancellationToken = default)
        {
            using (var scope = _scope.BeginLifetimeScope())
                return await scope.Resolve<IMediator>().Send(request, cancellationToken);
        }

        public async Task Publish(object notification, CancellationToken cancellationToken = default)
        {
            using (var scope = _scope.BeginLifetimeScope())
                await scope.Resolve<IMediator>().Publish(notification, cancellationToken);
        }

        public async Task Publish<TNotification>(TNotification notification, CancellationToken cancellationToken = default) where TNotification : INotification
        {
            using (var scope = _scope.BeginLifetimeScope())
                await scope.Resolve<IMediator>().Publish(notification, cancellationToken);
        }
    }
}
