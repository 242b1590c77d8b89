/*
 * Cancels a running pre-processor stage and reports where its queue is shown. The handler sends a
 * CancelRunningStageCommand through the mediator. It then reads the pre-processor's queue from the
 * indexing read model and finds the first indexing page that offers that queue's type. It returns
 * that page's id together with the queue id.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.Indexing.Domain.Commands.PreProcessor;
using PriraTor.WebApps.Indexing.ReadModel;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace WelroMex.API.Pages.Indexing.Requests
{
	public static class CancelPreProcessor
	{
		public class Request : IRequest<(string pageId, string queueId)>
		{
			public Guid ProcessorId { get; }

			public Request(Guid processorId)
			{
				ProcessorId = processorId;
			}
		}

		public class Handler : IRequestHandler<Request, (string pageId, string queueId)>
		{
			private readonly IndexingReadContext _readModel;

			private readonly IPageManagementService _pageManagement;

			private readonly IMediator _mediator;

			public Handler(IndexingReadContext readModel, IPageManagementService pageManagement, IMediator mediator)
			{
				_readModel = readModel;
				_pageManagement = pageManagement;
				_mediator = mediator;
			}

			public async Task<(string pageId, string queueId)> Handle(Request request, CancellationToken cancellationToken)
			{
				// The cancel command is sent before the lookup, so it goes out even when getReturn
				// later throws because the queue or page is missing.
				await requestCancellation(request, cancellationToken);
				await waitForCancellation(request, cancellationToken);
				return await getReturn(request);
			}

			private async Task requestCancellation(Request request, CancellationToken cancellationToken)
			{
				await _mediator.Send(new CancelRunningStageCommand(request.ProcessorId), cancellationToken);
			}

			private Task waitForCancellation(Request request, CancellationToken cancellationToken)
			{
				return Task.CompletedTask;
			}

			private async Task<(string pageId, string queueId)> getReturn(Request request)
			{
				// Reads only the queue of the pre-processor's item; FirstOrDefaultAsync yields
				// null when no pre-processor has this id.
				QueueDto queue = await (from dto in _readModel.PreProcessors
				where dto.Id == request.ProcessorId
				select dto.Item.Queue).FirstOrDefaultAsync();
				// The queue != null test keeps a missing queue from throwing inside the lambda, so
				// the page simply stays null and the check below throws.
				IIndexingPage indexingPage = (from p in _pageManagement.GetPages().OfType<IIndexingPage>()
				where queue != null && p.QueueTypes.Any((IQueueType t) => t.Id == queue.TypeId)
				select p).FirstOrDefault();
				if (queue == null || indexingPage == null)
				{
					throw new InvalidOperationException();
				}
				// The "D" format gives the hyphenated 36-character form without braces.
				return (indexingPage.Id, queue.Id.ToString("D"));
			}
		}
	}
}
