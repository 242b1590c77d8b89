/*
 * Serves a small JPEG thumbnail of one scanned page in a session. The page is fetched from the
 * scanner service. If it has no cached thumbnail, a file beside the page image is written with a
 * scaled copy, stored on the page as CachedThumbnail, and then streamed back as image/jpeg. Once
 * CachedThumbnail is set, the resize step is skipped. File errors while writing the thumbnail turn
 * into a 503 answer carrying a retry-later error model.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using WelroMex.Injection;
using WelroMex.New_Core.Interfaces.Services;
using WelroMex.Session;

namespace WelroMex.WebAPI.Actions
{
    public class GetSessionPageThumbnailAction : ScanSessionAction
    {
        private readonly IScannerService _scannerService;

        public GetSessionPageThumbnailAction(string sessionId, string pageId, IScannerService scannerService, ISessionService sessionService) : base(sessionId, scannerService, sessionService)
        {
            _scannerService = scannerService;

            AddAction(ct => GetPage(pageId, ct));
        }

        private async Task<HttpResponseMessage> GetPage(string pageId, CancellationToken ct)
        {
            var page = await _scannerService.GetScannedPage(pageId, Session, ct);

            // An unknown page id answers Not Found before any file work starts.
            if(page == null) return NotFound();

            if (page.CachedThumbnail == null)
            {
                // Resize
                var thumbFile = new FileInfo(Path.ChangeExtension(Path.Combine(page.Location.Directory.FullName, page.Location.Name), "ewathumb"));

                try
                {
                    // An existing read-only thumbnail is turned into ReadOnlyException so it takes
                    // the same 503 path as IO failures.
                    if (thumbFile.Exists && thumbFile.IsReadOnly)
                        throw new ReadOnlyException();

                    // FileMode.Create truncates an existing file, so an earlier thumbnail is
                    // overwritten rather than appended to.
                    using (var fs = thumbFile.Open(FileMode.Create))
                    {
                        await Resize(page, fs);
                    }
                }
                catch (Exception e) when (e is IOException || e is ReadOnlyException)
                {
                    // Both IO errors and the read-only case answer 503 with
                    // ThumbnailProcessingErrorModel. CachedThumbnail stays null, so a later
                    // request tries the resize again.
                    return ErrorResponse(HttpStatusCode.ServiceUnavailable, new ThumbnailProcessingErrorModel());
                }

                // Set only after Resize has written the file and the using block has closed it.
                page.CachedThumbnail = thumbFile;
            }

            // The read stream opened here is handed to StreamContent as the response body.
            var content = new StreamContent(page.CachedThumbnail.OpenRead());
            content.Headers.ContentType = MediaTypeHeaderValue.Parse("image/jpeg");

            // No status code is set, so the message keeps HttpResponseMessage's default of 200 OK.
            return new HttpResponseMessage
            {
                Content = content
            };
        }

        /// <summary>
        /// Decodes the page image, scales it so its longer side becomes 128 pixels, and writes it
        /// to outStream as JPEG at quality 85.
        /// </summary>
        private async Task<ResizeResult> Resize(ScannedPage page, Stream outStream)
        {
            using (var fs = page.Location.OpenRead())
            {
                using (var image = Image.FromStream(fs))
                {
                    // Find ideal size
                    var scale = 1f;
                    // The scale is based on the longer side. A 3000×2000 image gives 128/3000,
                    // about 0.0427, so the floors below produce 128×85. A square image takes the
                    // width branch.
                    if (image.Size.Height > image.Size.Width)
                        scale = 128f / (float) image.Size.Height;
                    else
                        scale = 128f / (float) image.Size.Width;

                    // The destination rectangle sits at the origin with the scaled, floored size,
                    // and the new bitmap is created at exactly that size.
                    var rect = new Rectangle(0, 0, (int) Math.Floor(image.Width * scale), (int) Math.Floor(image.Height * scale));

                    using (var newBitmap = new Bitmap(rect.Width, rect.Height))
                    {
                        using (var newGraphic = Graphics.FromImage(newBitmap))
                        {
                            // These settings favour speed over quality: source pixels are copied
                            // without blending, and interpolation is low quality.
                            newGraphic.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                            newGraphic.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
                            newGraphic.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Low;
                            newGraphic.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                            newGraphic.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighSpeed;

                            using (var wrapMode = new ImageAttributes())
                            {
                                // TileFlipXY mirrors the image past its edges while sampling,
                                // which keeps border pixels from blending with empty space.
                                wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                                newGraphic.DrawImage(image, rect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
                            }
                        }

                        // One encoder parameter is set: JPEG quality 85 on a scale of 0 to 100.
                        var encoderParameters = new EncoderParameters(1);
                        encoderParameters.Param[0] = new EncoderParameter(Encoder.Quality, 85L);

                        newBitmap.Save(outStream, GetJpegEncoder(ImageFormat.Jpeg), encoderParameters);
                    }
                }
            }

            return new ResizeResult
            {
                Type = "image/jpeg"
            };
        }

        /// <summary>
        /// Returns the first codec whose FormatID equals the format's Guid, searching the list from
        /// GetImageDecoders. If nothing matches, it returns null.
        /// </summary>
        private ImageCodecInfo GetJpegEncoder(ImageFormat format)
        {
            var codecs = ImageCodecInfo.GetImageDecoders();

            foreach (var codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                    return codec;
            }

            return null;
        }

        [DelegateFactory]
        public delegate GetSessionPageThumbnailAction Factory(string sessionId, string pageId);
    }

    /// <summary>
    /// Carries the MIME type of a thumbnail that Resize produced.
    /// </summary>
    class ResizeResult
    {
        public string Type { get; internal set; }
    }

    /// <summary>
    /// Error body sent with the 503 answer when the thumbnail file cannot be written.
    /// </summary>
    class ThumbnailProcessingErrorModel : WebAPI.Models.ErrorModel
    {
        public override string Type => "ThumbnailProcessing";
        public override string Message => "Thumbnail is currently processing. Please try again soon";
    }
}
