/*
 * Answers the history redirect query. It loads the queue together with its items and each item's
 * file from the indexing read model, picks the requested item, and builds an MVC URL to the File
 * controller's History action for that item's file.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Mvc;
using PriraTor.WebApps.Indexing.ReadModel;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace WelroMex.Application.Pages.Indexing.Queries
{

       internal class GetItemHistoryRedirectQueryHandler : IRequestHandler<GetItemHistoryRedirectQuery, string>
        {
                private readonly IndexingReadContext _readModel;
                private readonly UrlHelper _urlHelper;

                public GetItemHistoryRedirectQueryHandler(
                        IndexingReadContext readModel,
                        UrlHelper urlHelper)
                {
                        _readModel = readModel;
                        _urlHelper = urlHelper;
                }

                public Task<string> Handle(GetItemHistoryRedirectQuery message, CancellationToken cancellationToken)
                {
                        // The eager includes make sure Items and their File are populated once
                        // Single returns. Single throws if no queue matches the id or more than
                        // one does, and the same holds for the item inside the loaded queue.
                        var file = _readModel.Queues
                                .Include(q => q.Items)
                                .ThenInclude(dto => dto.File)
                                .Single(queue => queue.Id == message.QueueId)
                                .Items.Single(i => i.Id == message.ItemId)
                                .File;

                        // The lookup runs synchronously, so the URL is wrapped in an already
                        // completed task.
                        return Task.FromResult(_urlHelper.Action("History", "File", new { fileId = file.ToString() }));
                }
        }
}
