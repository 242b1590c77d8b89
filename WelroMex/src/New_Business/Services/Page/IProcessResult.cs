/*
 * Holds the artifacts produced by a process as a collection.
 */
using System.Collections.Generic;

namespace WelroMex.New_Business.Services.Page
{
    public interface IProcessResult
    {
        ICollection<IProcessArtifact> Artifacts { get; }
    }
}
