/*
 * Answers three MediatR requests for campaign summaries from the read database. Each request
 * carries only its filter. Each of the three handlers in CampaignQueryHandlers opens a fresh
 * FormsReadContext, narrows the Campaigns set and passes the still unexecuted query to
 * CampaignSummary.For, which runs it and adds the form counts. The context is disposed only after
 * that awaited call has materialized the summaries, so the returned objects do not need it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using PriraTor.WebApps.Forms.ReadModel;

namespace PriraTor.WebApps.Forms.Queries
{
    /// <summary>
    /// The summaries of the campaigns with these ids that exist.
    /// </summary>
    public class CampaignsByIdQuery : IRequest<ICampaignSummary[]>
    {
        public CampaignsByIdQuery(IEnumerable<Guid> campaignIds)
        {
            // The sequence is enumerated once here, so a lazy source is read at construction and
            // not when the query runs.
            CampaignIds = campaignIds.ToArray();
        }

        public CampaignsByIdQuery(params Guid[] campaignIds)
        {
            // The array is kept as passed; with no arguments it is empty, and the handler then
            // finds no campaigns and returns an empty array.
            CampaignIds = campaignIds;
        }

        public Guid[] CampaignIds { get; }
    }

    /// <summary>
    /// The summary of one campaign; null when there is none.
    /// </summary>
    public class CampaignSummaryQuery : IRequest<ICampaignSummary>
    {
        public CampaignSummaryQuery(Guid campaignId)
        {
            CampaignId = campaignId;
        }

        public Guid CampaignId { get; }
    }

    /// <summary>
    /// The campaigns of a page by name, open ones only unless <see cref="IncludeClosed"/>; those
    /// whose name contains <see cref="Name"/> when it is set.
    /// </summary>
    public class CampaignsForPageQuery : IRequest<ICampaignsForPageQueryResponse>
    {
        public CampaignsForPageQuery(string pageId)
        {
            PageId = pageId;
        }

        public string PageId { get; }
        public string Name { get; set; }
        /// <summary>
        /// False by default, so closed campaigns are left out unless a caller opts in.
        /// </summary>
        public bool IncludeClosed { get; set; }
    }

    public interface ICampaignsForPageQueryResponse
    {
        IEnumerable<ICampaignSummary> Campaigns { get; }
    }

    internal class CampaignsForPageQueryResponse : ICampaignsForPageQueryResponse
    {
        public IEnumerable<ICampaignSummary> Campaigns { get; set; }
    }

    public class CampaignQueryHandlers :
        IRequestHandler<CampaignsByIdQuery, ICampaignSummary[]>,
        IRequestHandler<CampaignSummaryQuery, ICampaignSummary>,
        IRequestHandler<CampaignsForPageQuery, ICampaignsForPageQueryResponse>
    {
        private readonly string _connectionString;

        public CampaignQueryHandlers(string connectionString)
        {
            _connectionString = connectionString;
        }

        public async Task<ICampaignSummary[]> Handle(CampaignsByIdQuery request, CancellationToken cancellationToken)
        {
            // A list of ids lets EF Core translate Contains into a set test in SQL. Ids with no
            // campaign are simply absent from the result, and the summaries come back in database
            // order, not in the order of the ids.
            var ids = request.CampaignIds.ToList();
            using (var context = new FormsReadContext(_connectionString))
                return await CampaignSummary.For(context, context.Campaigns.Where(c => ids.Contains(c.Id)), cancellationToken);
        }

        public async Task<ICampaignSummary> Handle(CampaignSummaryQuery request, CancellationToken cancellationToken)
        {
            using (var context = new FormsReadContext(_connectionString))
                return (await CampaignSummary.For(context, context.Campaigns.Where(c => c.Id == request.CampaignId), cancellationToken)).FirstOrDefault();
        }

        public async Task<ICampaignsForPageQueryResponse> Handle(CampaignsForPageQuery request, CancellationToken cancellationToken)
        {
            using (var context = new FormsReadContext(_connectionString))
            {
                // The filters compose, and each one narrows the previous query. For example,
                // IncludeClosed false and Name "sum" keep the page's open campaigns whose name
                // contains "sum".
                var campaigns = context.Campaigns.Where(c => c.PageId == request.PageId);
                if (!request.IncludeClosed)
                    campaigns = campaigns.Where(c => !c.Closed);
                if (!string.IsNullOrEmpty(request.Name))
                    campaigns = campaigns.Where(c => c.Name.Contains(request.Name));

                // Sorting by name before calling For keeps that order in the response, because For
                // maps the records in the order the query returns them.
                return new CampaignsForPageQueryResponse
                {
                    Campaigns = await CampaignSummary.For(context, campaigns.OrderBy(c => c.Name), cancellationToken)
                };
            }
        }
    }
}
