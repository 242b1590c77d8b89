/*
 * Each FrontendResult subtype exposes a Type string, and the converter registers three
 * discriminator strings, verify, queue-selection and merge, each paired with its subtype class.
 */
using WelroMex.Util.Serialization.Json;
using Newtonsoft.Json.Linq;
using System;

namespace WelroMex.API.Pages.Indexing.Models
{
    public abstract class FrontendResult
    {
        public abstract string Type { get; }
    }

    public class FrontendResultConverter : DiscriminatorConverter<FrontendResult>
    {
        public FrontendResultConverter() : base(null)
        {
            AddMap<VerifyFrontendResult>("verify");
            AddMap<QueueSelectionFrontendResult>("queue-selection");
            AddMap<MergeDocumentFrontendResult>("merge");
        }
    }
}
