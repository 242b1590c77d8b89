/*
 * Draws a coversheet into a PDF with PdfSharp. It moves a vertical cursor down the page, drawing
 * the title, then the scaled barcode image, then a two-column table of names and values. Each
 * row's height is measured before it is drawn. When a row would cross the bottom margin, drawing
 * moves to a fresh A4 page, and the graphics object in use is swapped to match. textHeight
 * measures text by the same word wrapping the formatter uses, so the rectangles it sizes can hold
 * the wrapped text.
 */
using System;
using System.IO;
using PdfSharp;
using PdfSharp.Fonts;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;
using PriraTor.WebApps.Forms.Generators.PDF;

namespace PriraTor.WebApps.Barcodes.Coversheet
{
    /// <summary>
    /// Lays a coversheet out on one A4 page: the title at the top, the barcode centred below it at
    /// most half the page wide, then one "name: value" line per value. Values that do not fit on
    /// the page continue on further pages.
    /// </summary>
    public class PdfGenerator
    {
        private const double Margin = 50;
        private const double TitleSize = 20;
        private const double ValueSize = 11;
        private const double LineGap = 4;

        public PdfGenerator()
        {
            // The font resolver is a process-wide setting. It is installed only when none is set,
            // so one set earlier stays in place. The fonts below ask for
            // EmbeddedFontResolver.Family, so an earlier resolver would also have to supply that
            // family.
            if (GlobalFontSettings.FontResolver == null)
            {
                GlobalFontSettings.FontResolver = new EmbeddedFontResolver();
            }
        }

        /// <summary>
        /// Writes the PDF to the target, which is left open at the end of the document.
        /// </summary>
        public void Generate(CoversheetContent content, Stream target)
        {
            using (var document = new PdfDocument())
            {
                document.Info.Title = content.Title ?? string.Empty;

                var page = newPage(document);
                var gfx = XGraphics.FromPdfPage(page);
                try
                {
                    // This is the usable width between the margins: about 595 points of A4 minus
                    // 100, so roughly 495.
                    var width = page.Width.Point - 2 * Margin;
                    var y = Margin;

                    if (!string.IsNullOrEmpty(content.Title))
                    {
                        var titleFont = new XFont(EmbeddedFontResolver.Family, TitleSize, XFontStyleEx.Bold);
                        var height = textHeight(gfx, content.Title, titleFont, width);
                        var formatter = new XTextFormatter(gfx) {Alignment = XParagraphAlignment.Center};
                        formatter.DrawString(content.Title, titleFont, XBrushes.Black, new XRect(Margin, y, width, height));
                        // The gap below the title is twice the title size, which is 40 points.
                        y += height + 2 * TitleSize;
                    }

                    if (content.Barcode != null && content.Barcode.Length > 0)
                    {
                        using (var ms = new MemoryStream(content.Barcode))
                        using (var image = XImage.FromStream(ms))
                        {
                            // The image is only ever scaled down, never enlarged. For example,
                            // with a width of 495 an image 600 points wide gets scale 247.5 / 600
                            // ≈ 0.41 and ends up 247.5 points wide.
                            var scale = Math.Min(1, width / 2 / image.PointWidth);
                            var imageWidth = image.PointWidth * scale;
                            var imageHeight = image.PointHeight * scale;
                            // The x offset centres the image between the margins.
                            gfx.DrawImage(image, Margin + (width - imageWidth) / 2, y, imageWidth, imageHeight);
                            y += imageHeight + 2 * TitleSize;
                        }
                    }

                    var nameFont = new XFont(EmbeddedFontResolver.Family, ValueSize, XFontStyleEx.Bold);
                    var valueFont = new XFont(EmbeddedFontResolver.Family, ValueSize, XFontStyleEx.Regular);
                    // Names take 35% of the width (about 173 points) and values take the rest.
                    var nameWidth = width * 0.35;
                    var valueWidth = width - nameWidth;

                    foreach (var value in content.Values)
                    {
                        var name = (value.Key ?? string.Empty) + ":";
                        var text = value.Value ?? string.Empty;
                        // A row is as tall as the taller of its two wrapped texts. The name is
                        // measured and drawn LineGap narrower, which leaves a gap before the value
                        // column.
                        var height = Math.Max(textHeight(gfx, name, nameFont, nameWidth - LineGap),
                            textHeight(gfx, text, valueFont, valueWidth));

                        // A row that would cross the bottom margin starts a new page. The old
                        // page's graphics is disposed first, and the cursor returns to the top
                        // margin.
                        if (y + height > page.Height.Point - Margin)
                        {
                            gfx.Dispose();
                            page = newPage(document);
                            gfx = XGraphics.FromPdfPage(page);
                            y = Margin;
                        }

                        var formatter = new XTextFormatter(gfx);
                        formatter.DrawString(name, nameFont, XBrushes.Black, new XRect(Margin, y, nameWidth - LineGap, height));
                        formatter.DrawString(text, valueFont, XBrushes.Black, new XRect(Margin + nameWidth, y, valueWidth, height));
                        y += height + LineGap;
                    }
                }
                finally
                {
                    // This disposes whichever graphics is current, including the one for the last
                    // page added.
                    gfx.Dispose();
                }

                // Passing false to Save keeps the target stream open after the document is
                // written.
                document.Save(target, false);
            }
        }

        private static PdfPage newPage(PdfDocument document)
        {
            var page = document.AddPage();
            page.Size = PageSize.A4;
            return page;
        }

        /// <summary>
        /// Height of the text wrapped at word breaks to the width.
        /// </summary>
        private static double textHeight(XGraphics gfx, string text, XFont font, double width)
        {
            // The result is the line count times the font's line height. Every paragraph counts as
            // at least one line, so empty text gives one line. A new line starts when adding the
            // next word would exceed the width. For example, "a b c" where "a b" fits but "a b c"
            // does not gives 2 lines.
            var lineHeight = font.GetHeight();
            var lines = 0;
            foreach (var paragraph in text.Replace("\r\n", "\n").Split('\n'))
            {
                lines++;
                var line = string.Empty;
                foreach (var word in paragraph.Split(' '))
                {
                    var candidate = line.Length == 0 ? word : line + " " + word;
                    // Because of the line.Length check, the first word of a line is always placed,
                    // even when it alone is wider than the width, so no word is ever split.
                    if (line.Length > 0 && gfx.MeasureString(candidate, font).Width > width)
                    {
                        lines++;
                        line = word;
                    }
                    else
                    {
                        line = candidate;
                    }
                }
            }

            return lines * lineHeight;
        }
    }
}
