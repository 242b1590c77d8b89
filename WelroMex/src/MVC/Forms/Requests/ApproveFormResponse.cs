/*
 * Result of an approve request, holding an optional redirect URL and form id.
 */
using System;

namespace WelroMex.MVC.Forms.Requests
{
    public class ApproveFormResponse
    {
        /// <summary>
        /// Builds a fresh instance on each access, with both FormId and RedirectUrl null.
        /// </summary>
        public static ApproveFormResponse NotFound => new ApproveFormResponse { FormId = null };
        
        public string RedirectUrl { get; set; }
        public Guid? FormId { get; set; }
    }
}
