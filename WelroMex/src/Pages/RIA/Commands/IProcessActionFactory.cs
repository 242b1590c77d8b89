/*
 * Builds an IProcessAction from an action configuration and a NameValueCollection of data.
 */
using WelroMex.Domain.Pages.Indexing;
using System.Collections.Specialized;
using PriraTor.WebApps.Administration.Pages.Indexing;

namespace WelroMex.Pages.RIA.Commands
{
    internal interface IProcessActionFactory
    {
        IProcessAction Create(IActionConfiguration action, NameValueCollection data);
    }
}
