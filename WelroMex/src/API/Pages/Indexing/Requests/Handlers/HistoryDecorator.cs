/*
 * Maps a bundle's stored history into HistoryEvent models and enriches them in place before
 * returning them. Every event gets its user's summary, and "ItemRouted" events also get a "name"
 * attribute on their source and target queue and page metadata. Queue ids from all routed events
 * are gathered so a single QueuesQuery resolves them together. Page names come from the indexing
 * pages that the page management service returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using PriraTor.WebApps.Administration.Pages;
using PriraTor.WebApps.Administration.Pages.Indexing;
using PriraTor.WebApps.API.Contracts.Shared.Metadata;
using PriraTor.WebApps.Authentication;
using PriraTor.WebApps.Bundle;
using PriraTor.WebApps.FileManagement;
using PriraTor.WebApps.Indexing.Queries;
using PriraTor.WebApps.Metadata.Serialization.Mapping;
using WelroMex.API.Shared.Files.Models;
using WelroMex.API.Pages.Indexing.Models;
using MediatR;

namespace WelroMex.API.Pages.Indexing.Requests.Handlers
{
    public class HistoryDecorator
    {
        /// <summary>
        /// Built once and shared by all instances, with the profiles that map bundle history into
        /// HistoryEvent arrays.
        /// </summary>
        private static readonly IMapper Mapper = createMapper();
        private readonly IPageManagementService _pageManagement;
        private readonly IMediator _mediator;
        private readonly IAuthenticationService _authenticationService;

        private static IMapper createMapper()
        {
            return new MapperConfiguration(cfg =>
                {
                    cfg.AddProfile<IndexingListProfile>();
                    cfg.AddProfile<MetadataProfile>();
                })
                .CreateMapper();
        }

        public HistoryDecorator(IPageManagementService pageManagement, IMediator mediator, IAuthenticationService authenticationService)
        {
            _pageManagement = pageManagement;
            _mediator = mediator;
            _authenticationService = authenticationService;
        }

        public async Task<HistoryEvent[]> GetDecoratedEvents(IFile file)
        {
            // The file must also be an IBundle, or the cast throws an InvalidCastException.
            var events = Mapper.Map<HistoryEvent[]>(((IBundle) file).History);
            await decorateRouteEvents(events);
            return events;
        }

        private async Task decorateRouteEvents(HistoryEvent[] events)
        {
            foreach (var historyEvent in events)
            {
                // One user lookup per event, even when several events share a user.
                historyEvent.UserSummary = GetUserSummary(historyEvent.User);
            }

            var routedEvents = events.Where(e => e.Type == "ItemRouted").ToList();

            // Only source and target entries whose value parses as a Guid survive. A value such as
            // "abc" becomes Guid.Empty and is then dropped, so it never reaches the query.
            var ids = routedEvents
                .SelectMany(e => e.Metadata)
                .Where(model => model.Id == "sourceId" || model.Id == "targetId")
                .OfType<SingleMetadataModel>()
                .Select(model => Guid.TryParse(model.Value, out var id) ? id : Guid.Empty)
                .Where(g => g != Guid.Empty);

            var queuesResult = await _mediator.Send(new QueuesQuery {Ids = ids.ToArray()});

            var pages = _pageManagement.GetPages().OfType<IIndexingPage>().ToList();
            var pageNames = pages.ToDictionary(page => page.Id, page => page.Name);
            // This sequence is deferred, so queueName re-enumerates the queue types of all
            // indexing pages for each queue summary.
            var queueTypes = pages.SelectMany(p => p.QueueTypes);
            var queueNames = queuesResult.Queues.ToDictionary(summary => summary.Id, summary => queueName(summary, queueTypes));

            foreach (var routedEvent in routedEvents)
            {
                addQueueName(routedEvent.Metadata.OfType<SingleMetadataModel>().SingleOrDefault(m => m.Id == "sourceId"), queueNames);
                addQueueName(routedEvent.Metadata.OfType<SingleMetadataModel>().SingleOrDefault(m => m.Id == "targetId"), queueNames);

                addPage(routedEvent.Metadata.OfType<SingleMetadataModel>().SingleOrDefault(m => m.Id == "sourcePageId"), pageNames);
                addPage(routedEvent.Metadata.OfType<SingleMetadataModel>().SingleOrDefault(m => m.Id == "targetPageId"), pageNames);
            }
        }

        private static string queueName(IQueueSummary summary, IEnumerable<IQueueType> queueTypes)
        {
            // A TypeId that matches no known queue type passes null, which falls through to the
            // default branch.
            return getQueueName(summary, queueTypes.FirstOrDefault(type => type.Id == summary.TypeId));
        }

        private static string getQueueName(IQueueSummary queue, IQueueType type)
        {
            // Case order matters, because the "default"-named shared queue must be tested before
            // the general shared case. For a shared type "Invoices", a queue "Europe" yields
            // "Invoices - Europe" and a queue "default" yields "Invoices". A personal queue shows
            // only its own name.
            switch (type)
            {
                case PersonalQueueType _:
                    return queue.Name ?? "";
                case SharedQueueType shared when queue.Name == "default":
                    return shared.Name ?? "";
                case SharedQueueType shared:
                    return $"{shared.Name} - {queue.Name}";
                default:
                    return "Unknown Queue";
            }
        }

        private static void addPage(SingleMetadataModel metadata, Dictionary<string, string> pageNames)
        {
            // The existing-"name" check stops a second decoration pass from adding a duplicate
            // attribute. Values missing from pageNames are left as they are.
            if (metadata is null || metadata.Attributes.Any(a => a.Key == "name") || string.IsNullOrEmpty(metadata.Value) || !pageNames.TryGetValue(metadata.Value, out var name))
            {
                return;
            }

            // Attributes is replaced by a new array one element longer, so the name comes after
            // any existing attributes.
            var list = metadata.Attributes.ToList();
            list.Add(new MetadataAttributeModel
            {
                Key = "name",
                Value = name
            });

            metadata.Attributes = list.ToArray();
        }

        private static void addQueueName(SingleMetadataModel metadata, Dictionary<Guid, string> queueNames)
        {
            // The value must parse as a Guid to match the keys built from the queue query result.
            if (metadata is null || metadata.Attributes.Any(a => a.Key == "name") || !Guid.TryParse(metadata.Value, out var id) || !queueNames.TryGetValue(id, out var name))
            {
                return;
            }

            var list = metadata.Attributes.ToList();
            list.Add(new MetadataAttributeModel
            {
                Key = "name",
                Value = name
            });

            metadata.Attributes = list.ToArray();
        }

        private UserSummary GetUserSummary(string userId)
        {
            // A null or empty id returns null without calling the service. Otherwise this returns
            // the first matching user, or null if none matches.
            return !string.IsNullOrEmpty(userId) ? _authenticationService.GetUsers(new UserSearchFilter {Id = userId}).FirstOrDefault() : null;
        }
    }
}
