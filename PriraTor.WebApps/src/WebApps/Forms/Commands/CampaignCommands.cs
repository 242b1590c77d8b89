/*
 * Requests sent through MediatR and carried out by CampaignCommandHandlers on the Campaign
 * aggregate. Creation returns the new campaign's Guid and the other requests return Unit. Each
 * request keeps its constructor values read-only; only the expiry of a new campaign is optional
 * and settable.
 */
using System;
using MediatR;

namespace PriraTor.WebApps.Forms.Commands
{
    /// <summary>
    /// Creates an open campaign on a page; the result is its id.
    /// </summary>
    public class CreateCampaignCommand : IRequest<Guid>
    {
        public CreateCampaignCommand(string pageId, string name)
        {
            PageId = pageId;
            Name = name;
        }

        public string PageId { get; }
        public string Name { get; }
        /// <summary>
        /// Left null, the campaign is created without an expiry; a value makes the aggregate raise
        /// CampaignExpirySet right after CampaignCreated.
        /// </summary>
        public DateTimeOffset? Expiry { get; set; }
    }

    public class ChangeCampaignNameCommand : IRequest
    {
        public ChangeCampaignNameCommand(Guid campaignId, string name)
        {
            CampaignId = campaignId;
            Name = name;
        }

        public Guid CampaignId { get; }
        public string Name { get; }
    }

    public class ChangeCampaignExpiryCommand : IRequest
    {
        public ChangeCampaignExpiryCommand(Guid campaignId, DateTimeOffset expiry)
        {
            CampaignId = campaignId;
            Expiry = expiry;
        }

        public Guid CampaignId { get; }
        public DateTimeOffset Expiry { get; }
    }

    /// <summary>
    /// Clears the expiry, as ChangeCampaignExpiryCommand can only set a value.
    /// </summary>
    public class DontExpireCampaignCommand : IRequest
    {
        public DontExpireCampaignCommand(Guid campaignId)
        {
            CampaignId = campaignId;
        }

        public Guid CampaignId { get; }
    }

    /// <summary>
    /// Closing or opening a campaign already in that state raises no event.
    /// </summary>
    public class CloseCampaignCommand : IRequest
    {
        public CloseCampaignCommand(Guid campaignId)
        {
            CampaignId = campaignId;
        }

        public Guid CampaignId { get; }
    }

    public class OpenCampaignCommand : IRequest
    {
        public OpenCampaignCommand(Guid campaignId)
        {
            CampaignId = campaignId;
        }

        public Guid CampaignId { get; }
    }
}
