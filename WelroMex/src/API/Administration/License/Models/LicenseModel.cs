/*
 * License data shapes returned by the administration API. LicenseModel adds nothing to
 * LicenseDataModel, and the module types pair a module's identity with its license flags and usage
 * counts.
 */
using System.ComponentModel.DataAnnotations;
using WelroMex.Models;

namespace WelroMex.API.Administration.License.Models
{
    public class LicenseModel: LicenseDataModel
    {
    }
    
    public class ModuleLicenceModel
    {
        public bool Enabled { get; set; }
        public bool Creatable { get; set; }
        public int Used { get; set; }
        public int Instances { get; set; }
    }
    
    public class ModuleModel
    {
        /// <summary>
        /// These setters are internal, so only this assembly can fill them; CreatePageUrl keeps a
        /// public setter.
        /// </summary>
        public string Description { get; internal set; }
        public string Id { get; internal set; }
        public string ShortName { get; internal set; }
        public string FullName { get; internal set; }
        public ModuleLicenceModel License { get; internal set; }

        public string CreatePageUrl { get; set; }
    }
}
