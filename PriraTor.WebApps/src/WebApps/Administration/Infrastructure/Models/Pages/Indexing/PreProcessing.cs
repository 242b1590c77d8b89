using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PriraTor.WebApps.Administration.Infrastructure.Models.Pages.Indexing
{
    /// <summary>
    /// The pre-processing pipeline of an indexing page: the stages a new item passes, in order,
    /// before it waits in its queue.
    /// </summary>
    public class PreProcessing
    {
        public List<PreProcessingStage> Stages { get; set; } = new List<PreProcessingStage>();
    }

    public class PreProcessingStage
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public StageProcessor Processor { get; set; }
    }

    /// <summary>
    /// What a stage does; the kind (xsi:type) names the worker that runs it.
    /// </summary>
    [XmlInclude(typeof(PriraTorServerPreProcessingStage))]
    [XmlInclude(typeof(ConverterPreProcessingStage))]
    [XmlInclude(typeof(OCRPreProcessingStage))]
    public abstract class StageProcessor
    {
    }

    /// <summary>
    /// Fetches the processed copy of the item's file from a capture server instance: the file of
    /// the same name under the instance's completed (or predefined, additional, not-found) path.
    /// </summary>
    public class PriraTorServerPreProcessingStage : StageProcessor
    {
        public Guid InstanceId { get; set; }
        public string AdditionalPath { get; set; }
        public string NotFoundPath { get; set; }
        public string CompletedPath { get; set; }
        public string PredefinedPath { get; set; }
    }

    /// <summary>
    /// Converts the item's file (an image) to PDF.
    /// </summary>
    public class ConverterPreProcessingStage : StageProcessor
    {
    }

    /// <summary>
    /// Recognises the text of the item's PDF, in Languages (e.g. "english").
    /// </summary>
    public class OCRPreProcessingStage : StageProcessor
    {
        public string Languages { get; set; }
    }
}
