/*
 * Turns ScanSettings into a job request body. WriteToStream checks the value, and WriteItem wraps
 * the mapped settings in a RalvirixJobRequest with validateOnly false. RalvirixJobSettings starts
 * from fixed defaults and overrides only the colour, duplex and DPI choices it recognises, while
 * PdfSetting and FileSetting form fixed nested parts of the body. Property names are serialized
 * verbatim as JSON keys.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using WelroMex.WebAPI.Administration.ScanProfiles.Models;
using Newtonsoft.Json;

namespace WelroMex.WebAPI.MediaTypeFormatters
{
    /// <summary>
    /// Write-only formatter that turns ScanSettings into a Ralvirix scan-job request body; it is
    /// picked only when the vendor media type below is negotiated.
    /// </summary>
    public class RalvirixJsonFormatter : BufferedMediaTypeFormatter
    {
        public RalvirixJsonFormatter()
        {
            SupportedMediaTypes.Add(new MediaTypeHeaderValue("application/vnd.prirator.scan-settings.ralvirix+json"));
        }

        public override bool CanReadType(Type type)
        {
            return false;
        }

        public override bool CanWriteType(Type type)
        {
            return type == typeof (ScanSettings);
        }

        public override void WriteToStream(Type type, object value, Stream writeStream, HttpContent content)
        {
            // Disposing the StreamWriter flushes the JSON and also closes writeStream.
            using (var writer = new StreamWriter(writeStream))
            {
                var settings = value as ScanSettings;
                if (settings != null)
                {
                    WriteItem(settings, writer);
                }
                else
                {
                    // A null value also ends up here, because the as-cast yields null.
                    throw new InvalidOperationException("Cannot serialize type");
                }
            }
        }

        private void WriteItem(ScanSettings settings, StreamWriter writer)
        {
            var jobSettings = new RalvirixJobSettings(settings);
            var json = JsonConvert.SerializeObject(new RalvirixJobRequest {jobSetting = jobSettings, validateOnly = false});

            // WriteLine adds a newline after the single JSON object.
            writer.WriteLine(json);
        }
    }

    public class RalvirixJobRequest
    {
        public bool validateOnly { get; set; }

        public RalvirixJobSettings jobSetting { get; set; }
    }

    public class RalvirixJobSettings
    {
        /// <summary>
        /// The defaults are set first, so any option that the switches or the DPI check don't match
        /// keeps its default.
        /// </summary>
        public RalvirixJobSettings(ScanSettings settings)
        {
            autoCorrectJobSetting = true;
            jobMode = "scan_and_store_temporary";
            originalSide = "one_sided";
            originalSize = "auto";
            scanColor = "auto_color";
            scanResolution = "300";
            pdfSetting = new PdfSetting
            {
                highCompressionPdf = false,
                pdfA = false
            };
            originalPreview = false;
            originalOrientation = "unreadable";
            fileSetting = new FileSetting
            {
                fileFormat = "pdf",
                multiPageFormat = true,
                compressionMethodColor = "jpeg",
                compressionMethodMonochrome = "mmr",
                compressionLevel = "level4"
            };

            // An enum value outside these four cases leaves scanColor at auto_color.
            switch (settings.Colour)
            {
                case ScanSettings.ColourOptions.Auto:
                    scanColor = "auto_color";
                    break;
                case ScanSettings.ColourOptions.BlackAndWhite:
                    scanColor = "monochrome_text";
                    break;
                case ScanSettings.ColourOptions.Colour:
                    scanColor = "color_text_photo";
                    break;
                case ScanSettings.ColourOptions.Greyscale:
                    scanColor = "grayscale";
                    break;
            }

            switch (settings.Duplex)
            {
                case ScanSettings.DuplexOptions.SingleSided:
                    originalSide = "one_sided";
                    break;
                case ScanSettings.DuplexOptions.DoubleSided:
                    // Double-sided maps to top_to_bottom; any duplex value not listed here keeps
                    // one_sided.
                    originalSide = "top_to_bottom";
                    break;
            }

            // Zero keeps the 300 default; for example, Dpi 600 gives scanResolution "600".
            if (settings.Dpi != 0)
            {
                scanResolution = settings.Dpi.ToString();
            }
        }

        /// <summary>
        /// These names are emitted verbatim as JSON keys, so renaming a property changes the
        /// request body.
        /// </summary>
        public bool autoCorrectJobSetting { get; set; }

        public string jobMode { get; set; }

        public string originalSide { get; set; }

        public string originalSize { get; set; }

        public string scanColor { get; set; }

        public string scanResolution { get; set; }

        public PdfSetting pdfSetting { get; set; }

        public bool originalPreview { get; set; }

        public string originalOrientation { get; set; }

        public FileSetting fileSetting { get; set; }
    }

    /// <summary>
    /// RalvirixJobSettings sets both flags to false, and no ScanSettings option changes them.
    /// </summary>
    public class PdfSetting
    {
        public bool highCompressionPdf { get; set; }
        public bool pdfA { get; set; }
    }

    /// <summary>
    /// RalvirixJobSettings sets every value here: a multi-page PDF with jpeg for colour and mmr for
    /// monochrome at level4, and ScanSettings has no effect on them.
    /// </summary>
    public class FileSetting
    {
        public bool multiPageFormat { get; set; }

        public string fileFormat { get; set; }

        public string compressionMethodMonochrome { get; set; }

        public string compressionMethodColor { get; set; }

        public string compressionLevel { get; set; }
    }
}
