using System;

namespace PriraTor.WebApps.Indexing.Domain.PreProcessor
{
    /// <summary>
    /// One configured stage of an indexing page's pre-processing pipeline. Worker names the
    /// executor ("PriraTor.WebApps.OCR", ...); the server stage reads its target and paths, other
    /// workers their Args.
    /// </summary>
    public interface IPreProcessorStage
    {
        Guid Id { get; }

        string Worker { get; }

        dynamic Args { get; }

        Guid TargetId { get; }

        string AdditionalPath { get; }

        string NotFoundPath { get; }

        string CompletedPath { get; }

        string PredefinedPath { get; }
    }
}
