// Stand-in for the barcode generation members of Aspose.BarCode (paid licence, not used) that the site
// calls: BarcodeGenerator with its parameters and the EncodeTypes symbologies. The image is drawn by
// ZXing.Net.
using System;
using System.Drawing.Imaging;
using System.IO;
using ZXing;
using ZXing.Common;
using ZXing.PDF417;
using ZXing.QrCode;

namespace Aspose.BarCode.Generation
{
    /// <summary>
    /// A symbology, named as in <see cref="EncodeTypes"/>.
    /// </summary>
    public class SymbologyEncodeType
    {
        internal SymbologyEncodeType(string typeName, BarcodeFormat format)
        {
            TypeName = typeName;
            Format = format;
        }

        public string TypeName { get; }

        internal BarcodeFormat Format { get; }

        public override string ToString() => TypeName;
    }

    public static class EncodeTypes
    {
        public static readonly SymbologyEncodeType Code39Standard = new SymbologyEncodeType("Code39Standard", BarcodeFormat.CODE_39);
        public static readonly SymbologyEncodeType Code128 = new SymbologyEncodeType("Code128", BarcodeFormat.CODE_128);
        public static readonly SymbologyEncodeType DataMatrix = new SymbologyEncodeType("DataMatrix", BarcodeFormat.DATA_MATRIX);
        public static readonly SymbologyEncodeType Pdf417 = new SymbologyEncodeType("Pdf417", BarcodeFormat.PDF_417);
        public static readonly SymbologyEncodeType QR = new SymbologyEncodeType("QR", BarcodeFormat.QR_CODE);
    }

    public enum EnableChecksum
    {
        Default,
        Yes,
        No
    }

    public enum CodeLocation
    {
        Below,
        Above,
        None
    }

    public enum BarCodeImageFormat
    {
        Bmp,
        Gif,
        Jpeg,
        Png,
        Tiff
    }

    public class CodetextParameters
    {
        /// <summary>
        /// Where the human-readable text goes; None draws the bars alone.
        /// </summary>
        public CodeLocation Location { get; set; } = CodeLocation.Below;
    }

    public class BarcodeParameters
    {
        /// <summary>
        /// Kept for the symbologies with an optional check character; the ones drawn here either
        /// always carry their own check (Code128, the two-dimensional codes) or none (Code39).
        /// </summary>
        public EnableChecksum IsChecksumEnabled { get; set; }

        public CodetextParameters CodeTextParameters { get; } = new CodetextParameters();
    }

    public class BaseGenerationParameters
    {
        public BarcodeParameters Barcode { get; } = new BarcodeParameters();

        /// <summary>
        /// Dots per inch of the image; a module is drawn about a third of a millimetre wide.
        /// </summary>
        public float Resolution { get; set; } = 96f;
    }

    public class BarcodeGenerator
    {
        private const double ModuleMillimetres = 0.33;

        private readonly SymbologyEncodeType _type;

        public BarcodeGenerator(SymbologyEncodeType type)
        {
            _type = type;
        }

        public string CodeText { get; set; }

        public BaseGenerationParameters Parameters { get; } = new BaseGenerationParameters();

        public void Save(Stream stream, BarCodeImageFormat format)
        {
            var options = _type.Format == BarcodeFormat.QR_CODE ? new QrCodeEncodingOptions {CharacterSet = "UTF-8"}
                : _type.Format == BarcodeFormat.PDF_417 ? new PDF417EncodingOptions {CharacterSet = "UTF-8"}
                : new EncodingOptions();
            options.PureBarcode = Parameters.Barcode.CodeTextParameters.Location == CodeLocation.None;

            var writer = new BarcodeWriter {Format = _type.Format, Options = options};
            var text = CodeText ?? string.Empty;

            var module = Math.Max(1, (int) Math.Round(Parameters.Resolution / 25.4 * ModuleMillimetres));
            var matrix = writer.Encode(text);
            options.Width = matrix.Width * module;
            options.Height = _type.Format == BarcodeFormat.CODE_39 || _type.Format == BarcodeFormat.CODE_128
                ? (int) Math.Round(Parameters.Resolution / 25.4 * 15)
                : matrix.Height * module;

            using (var bitmap = writer.Write(text))
            {
                bitmap.SetResolution(Parameters.Resolution, Parameters.Resolution);
                bitmap.Save(stream, imageFormat(format));
            }
        }

        private static ImageFormat imageFormat(BarCodeImageFormat format)
        {
            switch (format)
            {
                case BarCodeImageFormat.Bmp: return ImageFormat.Bmp;
                case BarCodeImageFormat.Gif: return ImageFormat.Gif;
                case BarCodeImageFormat.Jpeg: return ImageFormat.Jpeg;
                case BarCodeImageFormat.Tiff: return ImageFormat.Tiff;
                default: return ImageFormat.Png;
            }
        }
    }
}
