/*
 * Describes a module: description, id, short and full names and license, all settable only inside
 * this assembly, plus a freely settable page-creation URL.
 */
using WelroMex.API.Administration.License.Models;

namespace WelroMex.Models.Administration
{
    public class ModuleModel
    {
        public string Description { get; internal set; }
        public string Id { get; internal set; }
        public string ShortName { get; internal set; }
        public string FullName { get; internal set; }
        public ModuleLicenceModel License { get; internal set; }
        public string CreatePageUrl { get; set; }
    }
}
