/*
 * Body of a dispatch request: the addresses to create forms for, the metadata applied to each
 * form, and optional campaign and link ids.
 */
using PriraTor.WebApps.API.Contracts.Shared.Metadata;
using System;

namespace WelroMex.API.Pages.Forms.Dispatcher.Models
{
    public class DispatchRequestPayload
    {
        public string[] Addresses { get; set; }
        public MetadataItemModel[] Metadata { get; set; }
        public Guid? LinkId { get; set; }
        public Guid? CampaignId { get; set; }
    }
}
