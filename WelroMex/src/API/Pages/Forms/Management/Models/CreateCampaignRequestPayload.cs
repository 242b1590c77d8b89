/*
 * Body for creating a campaign: its name and an optional expiry time.
 */
using PriraTor.WebApps.Forms.Commands;
using FluentValidation;
using System;

namespace WelroMex.API.Pages.Forms.Management.Models
{
    public class CreateCampaignRequestPayload
    {
        public string Name { get; set; }
        public DateTimeOffset? Expiry { get; set; }
    }
}
