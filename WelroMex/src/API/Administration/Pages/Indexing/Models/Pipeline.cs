using System;
using Newtonsoft.Json;
using WelroMex.API.Administration.Pages.Indexing.Models.Processors;
using WelroMex.Util.Serialization.Json;

namespace WelroMex.API.Administration.Pages.Indexing.Models
{
    /// <summary>
    /// The pre-processing stages a new item of the page passes, in order, before it waits in its
    /// queue.
    /// </summary>
    public class Pipeline
    {
        public PipelineStage[] Stages { get; set; } = new PipelineStage[0];
    }

    public class PipelineStage
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public StageProcessor Processor { get; set; }
    }

    /// <summary>
    /// What a stage does; "type" is "priraTor" (a capture server), "converter" or "ocr".
    /// </summary>
    [JsonConverter(typeof(StageProcessorConverter))]
    public abstract class StageProcessor
    {
        public abstract string Type { get; }
    }

    public class StageProcessorConverter : DiscriminatorConverter<StageProcessor>
    {
        public StageProcessorConverter() : base(null)
        {
            AddMap<PriraTorProcessor>("priraTor");
            AddMap<ConverterProcessor>("converter");
            AddMap<OCRProcessor>("ocr");
        }
    }
}
