using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.Shared.Fields.Results;
using PriraTor.WebApps.Metadata;

namespace WelroMex.Shared.Fields.Results
{

    /// <summary>
    /// Converts results into metadata
    /// </summary>
    /// <remarks>
    /// Given a list of metadata fields, perform the normal field acquisition process (filter lookups, integration requests).  The results
    /// are used to populate the field and the operation returns a IMetadataCollection which can be added to a process or other operation.
    /// </remarks>
    public interface IFieldResultConverter
    {


        /// <summary>
        /// Filter lookups and integration requests may run during parsing, so the cancellation
        /// token can cut the work short.
        /// </summary>
        Task<IMetadataCollection> ParseFieldResults(IEnumerable<IFieldResult> results, IEnumerable<PriraTor.WebApps.Administration.Fields.Field> fields, CancellationToken ct);
    }
}
