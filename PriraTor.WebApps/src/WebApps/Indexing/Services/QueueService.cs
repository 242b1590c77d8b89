using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.EntityFrameworkCore;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.Indexing.Commands;
using PriraTor.WebApps.Indexing.Domain.Commands.Queue;
using PriraTor.WebApps.Indexing.ReadModel;
using PriraTor.WebApps.Util;
using Serilog;

namespace PriraTor.WebApps.Indexing.Services
{
    public interface IQueueService
    {
        /// <summary>
        /// The queue new work of the page goes to: of the page's default (else first) queue type, the user's own
        /// queue for a personal type, else the type's "default" queue; made when missing. Null for
        /// an unknown page, or a personal type without a user.
        /// </summary>
        Task<Guid?> GetDefaultQueueForPage(string pageId, CancellationToken ct, IPrincipal user = null);

        /// <summary>
        /// The queue of a queue type new work goes to, as for a page; personal types use the
        /// current principal.
        /// </summary>
        Task<Guid?> GetQueueForType(Guid typeId, CancellationToken ct);

        /// <summary>
        /// Makes the queues the user works in: the default queue of each shared type, and the
        /// user's own queue of each personal type, that the user may view.
        /// </summary>
        Task EnsureQueuesCreatedForAllPages(IPrincipal user, CancellationToken ct);
    }

    public class QueueService : IQueueService
    {
        internal const string DefaultQueueName = "default";

        /// <summary>
        /// Queues opened but perhaps not yet in the read model, so that they are not opened twice.
        /// </summary>
        private static readonly ConcurrentDictionary<(Guid, string), Guid> Opened = new ConcurrentDictionary<(Guid, string), Guid>();
        private static readonly SemaphoreSlim Mutex = new SemaphoreSlim(1);

        private readonly IPageManagementService _pageManagement;
        private readonly IndexingReadContext _read;
        private readonly IMediator _mediator;
        private readonly IPermissionsService _authz;
        private readonly ILogger _logger = Log.ForContext<QueueService>();

        public QueueService(IPageManagementService pageManagement, IndexingReadContext read, IMediator mediator, IPermissionsService authz)
        {
            _pageManagement = pageManagement;
            _read = read;
            _mediator = mediator;
            _authz = authz;
        }

        /// <summary>
        /// The name of a user's own queue of a personal queue type.
        /// </summary>
        public static string PersonalQueueName(IPrincipal user) => PersonalQueueType.GetQueueForUser(user);

        public async Task<Guid?> GetDefaultQueueForPage(string pageId, CancellationToken ct, IPrincipal user = null)
        {
            var page = _pageManagement.GetPage<IIndexingPage>(pageId);
            var type = page?.QueueTypes.Where(t => !t.Deleted).OrderByDescending(t => t.Default).FirstOrDefault();
            return type == null ? null : await queueFor(type, user ?? Thread.CurrentPrincipal, ct);
        }

        public async Task<Guid?> GetQueueForType(Guid typeId, CancellationToken ct)
        {
            var type = _pageManagement.GetPages().OfType<IIndexingPage>().SelectMany(p => p.QueueTypes).FirstOrDefault(t => t.Id == typeId && !t.Deleted);
            return type == null ? null : await queueFor(type, Thread.CurrentPrincipal, ct);
        }

        public async Task EnsureQueuesCreatedForAllPages(IPrincipal user, CancellationToken ct)
        {
            var types = _pageManagement.GetPages().OfType<IIndexingPage>()
                .SelectMany(p => p.QueueTypes)
                .Where(t => !t.Deleted)
                .Where(t => _authz.Authorize(user, IndexingResource.ForQueueType(t.Id), IndexingOperations.QueueType.View))
                .ToList();

            foreach (var type in types)
            {
                await queueFor(type, user, ct);
            }
        }

        private async Task<Guid?> queueFor(IQueueType type, IPrincipal user, CancellationToken ct)
        {
            string name;
            OpenQueueConfiguration options;
            switch (type)
            {
                case PersonalQueueType _:
                    name = PersonalQueueName(user);
                    if (string.IsNullOrEmpty(name))
                        return null;
                    options = new OpenPersonalQueueConfiguration(type, name);
                    break;
                default:
                    name = DefaultQueueName;
                    options = new OpenSharedQueueConfiguration(type, name);
                    break;
            }

            await Mutex.WaitAsync(ct);
            try
            {
                var existing = await _read.Queues.AsNoTracking()
                    .Where(q => q.TypeId == type.Id && q.Name == name && q.Status != QueueStatus.Closed)
                    .Select(q => (Guid?)q.Id)
                    .FirstOrDefaultAsync(ct);
                if (existing != null)
                    return existing;

                if (Opened.TryGetValue((type.Id, name), out var opened))
                    return opened;

                _logger.Debug("Opening queue {name} of queue type {typeId}", name, type.Id);
                var queueId = await _mediator.Send(new CreateQueueCommand(options), ct);
                Opened[(type.Id, name)] = queueId;

                // Callers look the queue up in the read model next: wait (up to 30 seconds) until it shows there.
                for (var attempt = 0; attempt < 300 && !await _read.Queues.AsNoTracking().AnyAsync(q => q.Id == queueId, ct); attempt++)
                    await Task.Delay(100, ct);
                return queueId;
            }
            finally
            {
                Mutex.Release();
            }
        }
    }
}
