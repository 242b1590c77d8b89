/*
 * Draws a barcode payload as a PNG with ZXing.Net. The symbology name is mapped case-insensitively
 * to a ZXing format, and each format gets its own encoding options. The text is encoded once at
 * its smallest size to count the modules. The writer's size is then set from that count and the
 * image is drawn and saved to the target. The work is synchronous and an already completed task is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using Serilog;
using ZXing;
using ZXing.Common;
using ZXing.PDF417;
using ZXing.PDF417.Internal;
using ZXing.QrCode;

namespace PriraTor.WebApps.Barcodes.Generation
{
    /// <summary>
    /// Draws the supported symbologies with ZXing.Net. Each module (the narrowest bar or the
    /// smallest square) is drawn <see cref="ModuleSize"/> pixels wide, and one-dimensional codes are
    /// drawn <see cref="LinearHeight"/> pixels high.
    /// </summary>
    public class DefaultBarcodeGenerator : IBarcodeGenerator
    {
        public const int ModuleSize = 3;
        public const int LinearHeight = 80;

        /// <summary>
        /// The lookup ignores case, so "qr" and "PDF417" both match.
        /// </summary>
        private static readonly IDictionary<string, BarcodeFormat> Formats =
            new Dictionary<string, BarcodeFormat>(StringComparer.OrdinalIgnoreCase)
            {
                {"Code39Standard", BarcodeFormat.CODE_39},
                {"Code128", BarcodeFormat.CODE_128},
                {"DataMatrix", BarcodeFormat.DATA_MATRIX},
                {"Pdf417", BarcodeFormat.PDF_417},
                {"QR", BarcodeFormat.QR_CODE}
            };

        private readonly ILogger _logger = Log.ForContext<DefaultBarcodeGenerator>();

        public Task Generate(BarcodePayload payload, Stream target)
        {
            // A null or unknown type throws before anything is written to the target.
            if (payload.Type == null || !Formats.TryGetValue(payload.Type, out var format))
            {
                throw new NotSupportedException($"Barcode type '{payload.Type}' is not supported");
            }

            _logger.Debug("Drawing a {type} barcode of {length} characters", payload.Type, payload.Text?.Length ?? 0);

            var writer = new BarcodeWriter
            {
                Format = format,
                Options = optionsFor(format, payload)
            };

            // Encoded once at its smallest to learn the number of modules, then drawn scaled.
            var matrix = writer.Encode(payload.Text ?? string.Empty);
            // The image width is the module count times ModuleSize. For example, a matrix 100
            // modules wide becomes 300 pixels.
            writer.Options.Width = matrix.Width * ModuleSize;
            // One-dimensional codes get a fixed height of 80 pixels. Two-dimensional codes scale
            // their height the same way as their width.
            writer.Options.Height = isLinear(format) ? LinearHeight : matrix.Height * ModuleSize;

            using (var bitmap = writer.Write(payload.Text ?? string.Empty))
            {
                // Only the bitmap is disposed here; the target stays open.
                bitmap.Save(target, ImageFormat.Png);
            }

            return Task.CompletedTask;
        }

        private static bool isLinear(BarcodeFormat format)
        {
            return format == BarcodeFormat.CODE_39 || format == BarcodeFormat.CODE_128;
        }

        private static EncodingOptions optionsFor(BarcodeFormat format, BarcodePayload payload)
        {
            switch (format)
            {
                case BarcodeFormat.PDF_417:
                    // PDF417 encodes its text as UTF-8 with a margin of 2.
                    var pdf417 = new PDF417EncodingOptions {CharacterSet = "UTF-8", Margin = 2};
                    if (payload.Columns > 0)
                    {
                        // PDF417 allows 1 to 30 data columns and 3 to 90 rows.
                        var columns = Math.Min(payload.Columns, 30);
                        // Setting the minimum and maximum columns to the same value fixes the
                        // column count exactly. For example, 40 requested columns become 30, and
                        // rows may be anything from 3 to 90.
                        pdf417.Dimensions = new Dimensions(columns, columns, 3, 90);
                    }

                    return pdf417;
                case BarcodeFormat.QR_CODE:
                    return new QrCodeEncodingOptions {CharacterSet = "UTF-8", Margin = 2};
                default:
                    // Code 39, Code 128 and DataMatrix fall through to here and get a margin of
                    // 10.
                    return new EncodingOptions {Margin = 10};
            }
        }
    }
}
