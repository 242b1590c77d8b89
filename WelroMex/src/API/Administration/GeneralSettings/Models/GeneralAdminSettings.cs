/*
 * Settings payload that the controller binds from request bodies and returns; it holds
 * administrator credentials, display, and queue-scanning options.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace WelroMex.API.Administration.GeneralSettings.Models
{
    public class GeneralAdminSettings
    {
        public string AdminPassword { get; set; }
        
        public string OtherAdminUsers { get; set; }
        
        

        public bool ShowRiaSearchBox { get; set; }
        
        /// <summary>
        /// Values below 1 fail data-annotation validation, so 0 and -5 are rejected and 1 passes.
        /// </summary>
        [Range(1,int.MaxValue)]
        public int QueueScannerInterval
        {
            get;
            set;
        }

        /// <summary>
        /// Private, so model binding and serialization of public properties skip it.
        /// </summary>
        private HttpPostedFileBase LogoUpload { get; set; }
    }
}
