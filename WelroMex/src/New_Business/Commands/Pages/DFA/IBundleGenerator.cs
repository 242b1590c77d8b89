/*
 * Asynchronously builds a basic bundle from a metadata collection and a DFA page. IBundle is
 * IDisposable, so the code that receives the returned bundle must dispose of it when finished.
 */
using System.Threading.Tasks;
using PriraTor.WebApps.Core.Metadata;
using static WelroMex.Helpers;
using WelroMex.Models.Settings.AppPages;
using WelroMex.Models.Settings.Fields;
using WelroMex.Models.Shared;
using WelroMex.New_Business.Metadata.Values;
using WelroMex.New_Business.Pages.DFA.Commands;
using WelroMex.New_Business.Services;
using WelroMex.New_Business.Types.Form.Bundle;
using WelroMex.New_Business.Types.Form.Bundle.Containers.Zip;
using WelroMex.Util;
using IMetadataCollection = PriraTor.WebApps.Core.Metadata.IMetadataCollection;

namespace WelroMex.New_Business.Commands.Pages.DFA
{
    public interface IBundleGenerator
    {
        Task<IBundle> CreateBasicBundle(IMetadataCollection metadata, IDFAPage page);
    }
}
