/*
 * Creates an indexing queue for a user and returns its details once the read model can see it. The
 * handler first checks permission, resolves the queue type from the indexing pages and rejects a
 * duplicate name. It then sends a CreateQueueCommand built for a personal or shared type. It polls
 * the read model until the new queue id appears, and only then asks the mediator for the queue
 * details, so that request does not run before the queue is readable.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Authorization;
using PriraTor.WebApps.Authorization.Contracts.Pages.Indexing;
using PriraTor.WebApps.Indexing.Commands;
using PriraTor.WebApps.Indexing.Domain.Commands.Queue;
using PriraTor.WebApps.Indexing.ReadModel;
using WelroMex.API.Pages.Indexing.Models;
using WelroMex.Util.Polly;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Serilog;

namespace WelroMex.API.Pages.Indexing.Requests
{
	public static class CreateQueue
	{
		public class Request : IRequest<QueueDetails>
		{
			public CreateQueueRequestModel Payload { get; }

			public IPrincipal User { get; }

			public Request(CreateQueueRequestModel payload, IPrincipal user)
			{
				Payload = payload;
				User = user;
			}
		}

		public class Handler : IRequestHandler<Request, QueueDetails>
		{
			private readonly ILogger _logger = Log.ForContext<Handler>();

			private readonly IPermissionsService _authz;

			private readonly IMediator _mediator;

			private readonly IPageManagementService _pageManagement;

			private readonly IndexingReadContext _readModel;

			public Handler(IPermissionsService authz, IMediator mediator, IPageManagementService pageManagement, IndexingReadContext readModel)
			{
				_authz = authz;
				_mediator = mediator;
				_pageManagement = pageManagement;
				_readModel = readModel;
			}

			public async Task<QueueDetails> Handle(Request request, CancellationToken cancellationToken)
			{
				IQueueType type = await guard(request);
				Guid queueId = await createQueue(type, request.Payload.Name, cancellationToken);
				await waitForRead(queueId, cancellationToken);
				return await _mediator.Send(new GetQueueDetailsRequest(queueId), cancellationToken);
			}

			private async Task waitForRead(Guid queueId, CancellationToken cancellationToken)
			{
				// Each probe is an Any query on the queue id, and the predicate !b marks a probe
				// that found nothing. The overall timeout is 30 seconds, and the delay function
				// gives i * 100 ms, so attempts 1, 2 and 3 wait 100, 200 and 300 ms.
				await PollyHelpers.PollWithTimeout(async (CancellationToken token) => await _readModel.Queues.AsNoTracking().AnyAsync((QueueDto dto) => dto.Id == queueId, token), (bool b) => !b, TimeSpan.FromSeconds(30.0), (int i) => TimeSpan.FromMilliseconds(i * 100), cancellationToken);
			}

			private Task<Guid> createQueue(IQueueType type, string name, CancellationToken cancellationToken)
			{
				OpenQueueConfiguration options;
				// Only personal and shared queue types can be opened; any other IQueueType ends in
				// an exception before a command is sent.
				if (type is PersonalQueueType queueTypeP)
				{
					options = new OpenPersonalQueueConfiguration(queueTypeP, name);
				}
				else
				{
					if (!(type is SharedQueueType queueTypeS))
					{
						throw new InvalidOperationException("Cannot open queue of type {queueType}");
					}
					options = new OpenSharedQueueConfiguration(queueTypeS, name);
				}
				return _mediator.Send(new CreateQueueCommand(options), cancellationToken);
			}

			private async Task<IQueueType> guard(Request request)
			{
				Guid Id = request.Payload.TypeId;
				// Permission is checked on the raw type id before the type lookup, so the lookup
				// and the name query run only for authorized users.
				if (!_authz.Authorize(request.User, IndexingResource.ForQueueType(Id), "http://webapps.prirator.com/authorization/operations/indexing/queueType#create"))
				{
					_logger.Debug("User does not have access to resource");
					// Each guard failure throws an InvalidOperationException with no message and
					// logs its reason only at Debug level.
					throw new InvalidOperationException();
				}
				// Searches the queue types of every indexing page; if several pages share a type
				// id, the first match in page order wins.
				IQueueType type = (from page in _pageManagement.GetPages().OfType<IIndexingPage>()
				from t in page.QueueTypes
				where t.Id == request.Payload.TypeId
				select t).FirstOrDefault();
				if (type == null)
				{
					_logger.Debug($"QueueType Id {request.Payload.TypeId} doesn't exist");
					throw new InvalidOperationException();
				}
				// Names are unique per queue type, compared case-insensitively (in memory: the store
				// cannot compare by culture), so "Inbox" and
				// "inbox" collide within one type but not across types.
				if ((await _readModel.Queues.Where((QueueDto q) => q.TypeId == type.Id).Select((QueueDto q) => q.Name).ToListAsync()).Any((string name) => string.Equals(name, request.Payload.Name, StringComparison.InvariantCultureIgnoreCase)))
				{
					_logger.Debug("Queue with specified name " + request.Payload.Name + " already exists");
					throw new InvalidOperationException();
				}
				return type;
			}
		}
	}
}
