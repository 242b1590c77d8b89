/*
 * Groups template and upload settings, built-in and custom upload fields, and the allowed field
 * type names for one integration instance.
 */
using System.Collections.Generic;
using PriraTor.IntegrationServices.Client;

namespace WelroMex.API.Administration.Integrations.Models
{
    public class IntegrationUploadTemplate
    {
        public IEnumerable<Setting> Template { get; set; }
        
        public IEnumerable<Setting> Upload { get; set; }
        
        public IEnumerable<UploadField> BuiltIn { get; set; }
        public IEnumerable<UploadField> Custom { get; set; }
     
        
        public string InstanceId { get; set; }
        
        /// <summary>
        /// A flag that the handler or client reads to allow a user option.
        /// </summary>
        public bool AllowUser { get; set; }
        
        public IEnumerable<string> FieldTypes { get; set; }


    }
}
