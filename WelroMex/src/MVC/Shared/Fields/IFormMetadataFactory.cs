/*
 * Builds a metadata collection from a posted NameValueCollection and a set of platform fields,
 * asynchronously and with cancellation. includeUnmatched is optional and defaults to false.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Administration.Fields;

namespace WelroMex.MVC.Shared.Fields
{
    public interface IFormMetadataFactory
    {
        Task<IMetadataCollection> From(NameValueCollection form, IEnumerable<Field> fields, CancellationToken cancellationToken, bool includeUnmatched = false);
    }
}
