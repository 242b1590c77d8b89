/*
 * Events raised by the Campaign aggregate. The expiry has separate events for being set the first
 * time, changed and removed; closing and opening carry no data.
 */
using System;
using PriraTor.WebApps.Common.Domain;

namespace PriraTor.WebApps.Forms.Domain.Events.Campaign
{
    /// <summary>
    /// A named group of the forms of one page; new campaigns are open.
    /// </summary>
    public class CampaignCreated : DomainEvent
    {
        public string PageId { get; set; }

        public string Name { get; set; }
    }

    public class CampaignRenamed : DomainEvent
    {
        public string Name { get; set; }
    }

    public class CampaignClosed : DomainEvent
    {
    }

    public class CampaignOpened : DomainEvent
    {
    }

    /// <summary>
    /// Raised only when the campaign had no expiry; a later change uses CampaignExpiryChanged.
    /// </summary>
    public class CampaignExpirySet : DomainEvent
    {
        public DateTimeOffset Expiry { get; set; }
    }

    public class CampaignExpiryChanged : DomainEvent
    {
        public DateTimeOffset Expiry { get; set; }
    }

    public class CampaignExpiryRemoved : DomainEvent
    {
    }
}
