/*
 * Result of creating a form: the page, optional campaign, saved-form id and token.
 */
using System;

namespace WelroMex.API.Pages.Forms.Management.Models
{
    public class CreateFormResponse
    {
        public string PageId { get; set; }
        public Guid? CampaignId { get; set; }
        public Guid SavedId { get; set; }
        public string Token { get; set; }
    }
}
