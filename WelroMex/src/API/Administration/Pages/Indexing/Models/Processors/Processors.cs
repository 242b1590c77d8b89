using System;

namespace WelroMex.API.Administration.Pages.Indexing.Models.Processors
{
    /// <summary>
    /// Takes the processed copy of the item's file from the capture server TargetId: the file of
    /// the same name under its completed (or predefined, additional, not-found) path.
    /// </summary>
    public class PriraTorProcessor : StageProcessor
    {
        public override string Type => "priraTor";

        public Guid TargetId { get; set; }

        public string AdditionalPath { get; set; }

        public string NotFoundPath { get; set; }

        public string CompletedPath { get; set; }

        public string PredefinedPath { get; set; }
    }

    /// <summary>
    /// Converts the item's file (an image) to PDF.
    /// </summary>
    public class ConverterProcessor : StageProcessor
    {
        public override string Type => "converter";
    }

    /// <summary>
    /// Recognises the text of the item's PDF in Languages (e.g. "english").
    /// </summary>
    public class OCRProcessor : StageProcessor
    {
        public override string Type => "ocr";

        public string Languages { get; set; }
    }
}
