/*
 * Renders a bundle's metadata against a forms page's fields into a PDF written to the caller's
 * stream. RenderForm writes the page title, then recurses through the fields, recording each field
 * name it shows. It then optionally lists the metadata left unshown and the attachments. text
 * turns each kind of metadata item into a string. Writer keeps the current page, its graphics and
 * a vertical position, and starts a new A4 page when the next block would pass the bottom margin.
 * The static constructor installs the embedded font resolver before any font is created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PriraTor.WebApps.Administration.Fields;
using PriraTor.WebApps.Administration.Pages.Forms;
using PriraTor.WebApps.Bundle;
using PriraTor.WebApps.Metadata;
using PriraTor.WebApps.Metadata.Values;

namespace PriraTor.WebApps.Forms.Generators.PDF
{
    /// <summary>
    /// Renders a form as a PDF with PDFsharp: the page name, then each field's label and value in
    /// field order, sections as headings; optionally the values no field shows and the list of
    /// attachments.
    /// </summary>
    public class PdfGenerator
    {
        private const double Margin = 50;
        private const double LabelWidth = 170;

        static PdfGenerator()
        {
            // Keeps any resolver already set, and runs before the class is first used, so before
            // Writer builds its fonts.
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new EmbeddedFontResolver();
        }

        /// <summary>
        /// Renders with both the attachment appendix and the unmatched-value section turned off.
        /// </summary>
        public Task RenderForm(IBundle bundle, IFormsPage page, Stream output) => RenderForm(bundle, page, output, false, false);

        public Task RenderForm(IBundle bundle, IFormsPage page, Stream output, bool attachmentAppendix, bool includeUnmatchedMetadata)
        {
            // With no metadata, every field still prints, with an empty value.
            var metadata = bundle.Metadata ?? new MetadataCollection();
            using (var document = new PdfDocument())
            {
                document.Info.Title = page.Name;
                var writer = new Writer(document);
                writer.Heading(page.Name, 16);

                // Holds the field names written, which are compared to metadata ids; the
                // comparison is case-sensitive by default.
                var shown = new HashSet<string>();
                writeFields(writer, page.Fields, metadata, shown);

                if (includeUnmatchedMetadata)
                {
                    // Example: with metadata ids name, email and ref, and fields name and email,
                    // only ref appears under "Other values".
                    var unmatched = metadata.Where(m => !shown.Contains(m.Id)).ToList();
                    if (unmatched.Any())
                    {
                        writer.Heading("Other values", 13);
                        foreach (var item in unmatched)
                            writer.Row(item.Name ?? item.Id, text(item));
                    }
                }

                if (attachmentAppendix)
                {
                    var attachments = bundle.Attachments.ToList();
                    if (attachments.Any())
                    {
                        writer.Heading("Attachments", 13);
                        foreach (var attachment in attachments)
                            writer.Row(attachment.Info.Name, $"{attachment.Info.Length:N0} bytes");
                    }
                }

                // Passing false leaves the output stream open, so the caller can still read it
                // after the document is disposed.
                document.Save(output, false);
            }

            // Rendering is synchronous, so the returned task has always already completed.
            return Task.CompletedTask;
        }

        private static void writeFields(Writer writer, IEnumerable<Field> fields, IReadOnlyMetadataCollection metadata, HashSet<string> shown)
        {
            // Disabled fields are skipped, including a disabled section and everything in it. The
            // rest are ordered by DisplayOrder within each level.
            foreach (var field in fields.Where(f => !f.Disabled).OrderBy(f => f.DisplayOrder))
            {
                if (field is PageSeperator section)
                {
                    writer.Heading(field.DisplayName ?? field.FieldName, 13);
                    // A section prints its heading and then recurses, so its fields also count as
                    // shown.
                    writeFields(writer, section.Fields, metadata, shown);
                    continue;
                }

                // HTML fields print nothing and are not marked as shown, so a value with the same
                // id would be listed under "Other values".
                if (field is HtmlField)
                    continue;

                shown.Add(field.FieldName);
                var item = metadata[field.FieldName];
                // A lookup that gives null prints an empty value.
                writer.Row(field.DisplayName ?? field.FieldName, item == null ? "" : text(item));
            }
        }

        private static string text(IMetaDataItem item)
        {
            // The first matching case wins, so the specific item types are tested before the
            // default, which flattens the item.
            switch (item)
            {
                case SingleMetadataItem single:
                    return single.Value ?? "";
                case MultipleMetadataItem multiple:
                    return string.Join(", ", multiple.Values.Select(v => v.Value));
                case GridMetadataItem grid:
                    // Example: rows [a, b] and [c, d] give "a | b" and "c | d" on separate lines.
                    return string.Join(Environment.NewLine, grid.Rows.Select(r => string.Join(" | ", r.Columns.Select(text))));
                case CollectionMetadataItem collection:
                    return string.Join(", ", collection.Select(text));
                case ObjectMetadataItem obj:
                    // Each member is printed on its own line as "label: value", with the Id used
                    // when the member has no Name.
                    return string.Join(Environment.NewLine, obj.Select(i => $"{i.Name ?? i.Id}: {text(i)}"));
                default:
                    return string.Join(", ", item.Flatten().Select(s => s.Value));
            }
        }

        /// <summary>
        /// Lays out text down A4 pages, starting a new page when one is full.
        /// </summary>
        private class Writer
        {
            private readonly PdfDocument _document;
            private readonly XFont _label = new XFont(EmbeddedFontResolver.Family, 10, XFontStyleEx.Bold);
            private readonly XFont _value = new XFont(EmbeddedFontResolver.Family, 10, XFontStyleEx.Regular);
            private PdfPage _page;
            private XGraphics _graphics;
            /// <summary>
            /// The top of the next block, in points from the top of the page.
            /// </summary>
            private double _y;

            public Writer(PdfDocument document)
            {
                _document = document;
                // A page exists from construction onward, so Heading and Row always have graphics
                // to draw on.
                newPage();
            }

            public void Heading(string text, double size)
            {
                var font = new XFont(EmbeddedFontResolver.Family, size, XFontStyleEx.Bold);
                // Taking 1.6 times the line height leaves space below the heading.
                var height = font.GetHeight() * 1.6;
                ensure(height);
                _graphics.DrawString(text ?? "", font, XBrushes.Black, new XRect(Margin, _y, width(), height), XStringFormats.TopLeft);
                _y += height;
            }

            public void Row(string label, string value)
            {
                // On A4, which is about 595 points wide, the usable width is about 495 points,
                // leaving about 325 for the value column.
                var valueWidth = width() - LabelWidth;
                var lines = Math.Max(lineCount(label, _label, LabelWidth), lineCount(value, _value, valueWidth));
                // Example: a value that wraps to 3 lines is given 3 line heights plus 6 points of
                // padding.
                var height = lines * _value.GetHeight() + 6;
                ensure(height);
                var formatter = new XTextFormatter(_graphics);
                // The label box is 10 points narrower than its column, which leaves a gap before
                // the value.
                formatter.DrawString(label ?? "", _label, XBrushes.Black, new XRect(Margin, _y, LabelWidth - 10, height));
                formatter.DrawString(value ?? "", _value, XBrushes.Black, new XRect(Margin + LabelWidth, _y, valueWidth, height));
                _y += height;
            }

            /// <summary>
            /// Estimates wrapped lines by adding words greedily while the measured width fits. Each
            /// paragraph starts a line, and a single word that is too wide still counts as one
            /// line. Example: if "a b" fits but "a b c" does not, the text takes 2 lines.
            /// </summary>
            private int lineCount(string text, XFont font, double available)
            {
                var count = 0;
                // Normalising \r\n first means a Windows line break counts as a single break.
                foreach (var paragraph in (text ?? "").Replace("\r\n", "\n").Split('\n'))
                {
                    var line = "";
                    count++;
                    foreach (var word in paragraph.Split(' '))
                    {
                        var candidate = line.Length == 0 ? word : line + " " + word;
                        if (line.Length > 0 && _graphics.MeasureString(candidate, font).Width > available)
                        {
                            count++;
                            line = word;
                        }
                        else
                        {
                            line = candidate;
                        }
                    }
                }

                // Even an empty text gets one line.
                return Math.Max(count, 1);
            }

            private double width() => _page.Width.Point - 2 * Margin;

            private void ensure(double height)
            {
                // Example: on A4, about 842 points tall, a block whose bottom would pass about 792
                // points moves to a new page.
                if (_y + height > _page.Height.Point - Margin)
                    newPage();
            }

            private void newPage()
            {
                // The previous page's graphics is disposed before drawing moves to the new page.
                _graphics?.Dispose();
                _page = _document.AddPage();
                _page.Size = PdfSharp.PageSize.A4;
                _graphics = XGraphics.FromPdfPage(_page);
                _y = Margin;
            }
        }
    }

    /// <summary>
    /// Gives PDFsharp the fonts that its package carries, so that PDFs render on any platform.
    /// </summary>
    internal class EmbeddedFontResolver : IFontResolver
    {
        /// <summary>
        /// The family name given to every XFont. ResolveTypeface ignores the requested family and
        /// maps every request to these faces.
        /// </summary>
        public const string Family = "Segoe WP";

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) =>
            new FontResolverInfo(bold ? "SegoeWP-Bold" : "SegoeWP", false, italic);

        public byte[] GetFont(string faceName) =>
            faceName == "SegoeWP-Bold" ? PdfSharp.WPFonts.FontDataHelper.SegoeWPBold : PdfSharp.WPFonts.FontDataHelper.SegoeWP;
    }
}
