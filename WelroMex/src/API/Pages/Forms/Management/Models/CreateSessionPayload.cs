/*
 * Body for starting a form session: an optional campaign, metadata items and an address for
 * notifications.
 */
using PriraTor.WebApps.API.Contracts.Shared.Metadata;

using System;

namespace WelroMex.API.Pages.Forms.Management.Models
{
    public class CreateSessionPayload
    {
        public Guid? CampaignId { get; set; }
        public MetadataItemModel[] Metadata { get; set; }
        public string NotificationAddress { get; set; }
    }
}
