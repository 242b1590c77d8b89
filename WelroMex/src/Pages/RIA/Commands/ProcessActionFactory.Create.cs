using System.Collections.Specialized;
using PriraTor.WebApps.Administration.Pages.Indexing;
using WelroMex.Domain.Pages.Indexing;
using WelroMex.MVC.Helpers;

namespace WelroMex.Pages.RIA.Commands
{
    partial class ProcessActionFactory
    {
        /// <summary>
        /// The process action of the posted form: its values become the action's metadata.
        /// </summary>
        public IProcessAction Create(IActionConfiguration action, NameValueCollection data)
        {
            return new ProcessAction { Metadata = NameValueMetadataParser.Parse(data) };
        }
    }
}
