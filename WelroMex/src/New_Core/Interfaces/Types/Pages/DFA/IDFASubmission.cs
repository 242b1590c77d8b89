/*
 * A DFA submission with a settable id, its process artifacts and its metadata collection.
 */
using System.Collections.Generic;
using PriraTor.WebApps.Core.Metadata;
using WelroMex.New_Business.Services.Page;


namespace WelroMex.New_Core.Interfaces.Types.Pages.DFA
{
    public interface IDFASubmission
    {
        string SubmissionId { get; set; }

        ICollection<IProcessArtifact> Artifacts { get; }
        IMetadataCollection Metadata { get; }
    }
}
