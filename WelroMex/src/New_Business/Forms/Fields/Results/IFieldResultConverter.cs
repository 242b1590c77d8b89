/*
 * Asynchronously converts field results into a metadata collection for a given fielded page, with
 * support for cancellation.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Core.Metadata;
using WelroMex.Models.Settings.AppPages;


namespace WelroMex.New_Business.Forms.Fields.Results
{
    public interface IFieldResultConverter
    {
        Task<IMetadataCollection> ParseFieldResults(IEnumerable<IFieldResult> results, IFieldedPage page, CancellationToken ct);
    }
}
