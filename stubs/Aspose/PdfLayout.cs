// Part of the Aspose.Pdf stand-in: lays out the pages of a Document (text fragments, tables, images and the
// footer) top to bottom and draws them with PDFsharp, starting a new sheet when the content reaches the
// bottom margin.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Aspose.Pdf.Text;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace Aspose.Pdf
{
    internal static class PdfLayout
    {
        public static void Render(PdfDocument pdf, IEnumerable<Page> pages)
        {
            StubFontResolver.Install();
            foreach (var page in pages)
            {
                new PageWriter(pdf, page).Write();
            }
        }

        /// <summary>
        /// Height of a paragraph set in the width. Images are also kept within the height.
        /// </summary>
        public static double Measure(XGraphics g, BaseParagraph paragraph, double width, double maxHeight, TextState inherited, HorizontalAlignment alignment)
        {
            var margin = paragraph.Margin ?? new MarginInfo();
            var inner = Math.Max(1, width - margin.Left - margin.Right);
            switch (paragraph)
            {
                case TextFragment text:
                    var font = fontOf(text.TextState.Over(inherited));
                    return margin.Top + wrap(g, text.Text, font, inner).Count * font.GetHeight() + margin.Bottom;
                case Table table:
                    var layout = TableLayout.For(table, inner);
                    return margin.Top + table.Rows.Items.Sum(row => layout.RowHeight(g, row, inherited)) + margin.Bottom;
                case Image image:
                    // Only the image's file path is read in this stub. Aspose.Pdf can also take
                    // the picture from the image's ImageStream.
                    using (var picture = XImage.FromFile(image.File))
                    {
                        return margin.Top + picture.PointHeight * scaleOf(picture, inner, maxHeight - margin.Top - margin.Bottom) + margin.Bottom;
                    }
                // Other paragraph kinds take no height and are not drawn in this stub. Aspose.Pdf
                // also lays out further kinds, such as HTML fragments.
                default:
                    return 0;
            }
        }

        public static void Draw(XGraphics g, BaseParagraph paragraph, double x, double y, double width, double maxHeight, TextState inherited, HorizontalAlignment alignment)
        {
            var margin = paragraph.Margin ?? new MarginInfo();
            var inner = Math.Max(1, width - margin.Left - margin.Right);
            x += margin.Left;
            y += margin.Top;
            switch (paragraph)
            {
                case TextFragment text:
                    var state = text.TextState.Over(inherited);
                    var font = fontOf(state);
                    var align = firstSet(state.HorizontalAlignment, paragraph.HorizontalAlignment, alignment);
                    foreach (var line in wrap(g, text.Text, font, inner))
                    {
                        var lineWidth = g.MeasureString(line, font).Width;
                        var offset = align == HorizontalAlignment.Center ? (inner - lineWidth) / 2
                            : align == HorizontalAlignment.Right ? inner - lineWidth
                            : 0;
                        // Text is always black in this stub, whatever colour the text state
                        // carries. Aspose.Pdf draws text in the state's foreground colour.
                        g.DrawString(line, font, XBrushes.Black, new XRect(x + Math.Max(0, offset), y, lineWidth, font.GetHeight()), XStringFormats.TopLeft);
                        y += font.GetHeight();
                    }

                    break;
                case Table table:
                    var layout = TableLayout.For(table, inner);
                    var top = y;
                    foreach (var row in table.Rows.Items)
                    {
                        var height = layout.RowHeight(g, row, inherited);
                        layout.DrawRow(g, row, x, y, height, inherited);
                        y += height;
                    }

                    layout.DrawBorder(g, x, top, y);
                    break;
                case Image image:
                    using (var picture = XImage.FromFile(image.File))
                    {
                        var scale = scaleOf(picture, inner, maxHeight - margin.Top - margin.Bottom);
                        var imageWidth = picture.PointWidth * scale;
                        var imageAlign = firstSet(paragraph.HorizontalAlignment, alignment);
                        var offset = imageAlign == HorizontalAlignment.Center ? (inner - imageWidth) / 2
                            : imageAlign == HorizontalAlignment.Right ? inner - imageWidth
                            : 0;
                        g.DrawImage(picture, x + offset, y, imageWidth, picture.PointHeight * scale);
                    }

                    break;
            }
        }

        public static void DrawBorder(XGraphics g, BorderInfo border, double left, double top, double right, double bottom)
        {
            if (border == null || border.Side == BorderSide.None)
            {
                return;
            }

            // Borders are always black in this stub, whatever colour the BorderInfo carries.
            // Aspose.Pdf draws them in that colour.
            var pen = new XPen(XColors.Black, border.Width);
            if (border.Side.HasFlag(BorderSide.Top)) g.DrawLine(pen, left, top, right, top);
            if (border.Side.HasFlag(BorderSide.Bottom)) g.DrawLine(pen, left, bottom, right, bottom);
            if (border.Side.HasFlag(BorderSide.Left)) g.DrawLine(pen, left, top, left, bottom);
            if (border.Side.HasFlag(BorderSide.Right)) g.DrawLine(pen, right, top, right, bottom);
        }

        private static HorizontalAlignment firstSet(params HorizontalAlignment[] alignments)
        {
            return alignments.FirstOrDefault(a => a != HorizontalAlignment.None);
        }

        private static double scaleOf(XImage picture, double width, double height)
        {
            return Math.Min(1, Math.Min(width / picture.PointWidth, Math.Max(1, height) / picture.PointHeight));
        }

        private static XFont fontOf(TextState state)
        {
            var style = XFontStyleEx.Regular;
            if (state.FontStyle.HasFlag(FontStyles.Bold)) style |= XFontStyleEx.Bold;
            if (state.FontStyle.HasFlag(FontStyles.Italic)) style |= XFontStyleEx.Italic;
            if (state.Underline) style |= XFontStyleEx.Underline;
            return new XFont(state.Font.FontName, state.FontSize, style);
        }

        /// <summary>
        /// The text broken into lines at its line breaks and, where a line is too wide, at spaces.
        /// </summary>
        private static List<string> wrap(XGraphics g, string text, XFont font, double width)
        {
            var lines = new List<string>();
            foreach (var paragraph in (text ?? string.Empty).Replace("\r\n", "\n").Split('\n'))
            {
                var line = string.Empty;
                foreach (var word in paragraph.Split(' '))
                {
                    var candidate = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && g.MeasureString(candidate, font).Width > width)
                    {
                        lines.Add(line);
                        line = word;
                    }
                    else
                    {
                        line = candidate;
                    }
                }

                lines.Add(line);
            }

            return lines;
        }

        private class PageWriter
        {
            private readonly PdfDocument _pdf;
            private readonly Page _page;
            private readonly List<PdfPage> _sheets = new List<PdfPage>();
            private XGraphics _gfx;
            private double _y;
            private double _bottom;
            private double _footerHeight;

            public PageWriter(PdfDocument pdf, Page page)
            {
                _pdf = pdf;
                _page = page;
            }

            private PageInfo Info => _page.PageInfo;
            private double Left => Info.Margin.Left;
            private double Width => Info.Width - Info.Margin.Left - Info.Margin.Right;
            private double Top => Info.Margin.Top;

            public void Write()
            {
                newSheet();

                if (_page.Footer != null)
                {
                    var footer = _page.Footer;
                    _footerHeight = footer.Margin.Top + footer.Margin.Bottom +
                                    footer.Paragraphs.Items.Sum(p => Measure(_gfx, p, footerWidth(), Info.Height, null, HorizontalAlignment.None));
                    _bottom = Info.Height - Math.Max(Info.Margin.Bottom, _footerHeight);
                }

                foreach (var image in _page.Images)
                {
                    using (var picture = XImage.FromFile(image.Key))
                    {
                        var rectangle = image.Value;
                        _gfx.DrawImage(picture, rectangle.LLX, Info.Height - rectangle.URY, rectangle.URX - rectangle.LLX, rectangle.URY - rectangle.LLY);
                    }
                }

                foreach (var paragraph in _page.Paragraphs.Items)
                {
                    if (paragraph is Table table)
                    {
                        placeTable(table);
                    }
                    else
                    {
                        var height = Measure(_gfx, paragraph, Width, _bottom - Top, null, HorizontalAlignment.None);
                        if (_y + height > _bottom && _y > Top)
                        {
                            newSheet();
                        }

                        Draw(_gfx, paragraph, Left, _y, Width, _bottom - _y, null, HorizontalAlignment.None);
                        _y += height;
                    }
                }

                _gfx.Dispose();
                drawFooters();
            }

            private double footerWidth()
            {
                return Info.Width - _page.Footer.Margin.Left - _page.Footer.Margin.Right;
            }

            private void newSheet()
            {
                _gfx?.Dispose();
                var sheet = _pdf.AddPage();
                sheet.Width = XUnit.FromPoint(Info.Width);
                sheet.Height = XUnit.FromPoint(Info.Height);
                _sheets.Add(sheet);
                _gfx = XGraphics.FromPdfPage(sheet);
                _y = Top;
                _bottom = Info.Height - Math.Max(Info.Margin.Bottom, _footerHeight);
            }

            /// <summary>
            /// Rows move to a new sheet when they do not fit; the table's border is drawn around
            /// the part on each sheet.
            /// </summary>
            private void placeTable(Table table)
            {
                var margin = table.Margin ?? new MarginInfo();
                var width = Math.Max(1, Width - margin.Left - margin.Right);
                var layout = TableLayout.For(table, width);
                var x = Left + margin.Left;

                _y += margin.Top;
                var partTop = _y;
                foreach (var row in table.Rows.Items)
                {
                    var height = layout.RowHeight(_gfx, row, null);
                    if (_y + height > _bottom && _y > Top)
                    {
                        layout.DrawBorder(_gfx, x, partTop, _y);
                        newSheet();
                        partTop = _y;
                    }

                    layout.DrawRow(_gfx, row, x, _y, height, null);
                    _y += height;
                }

                layout.DrawBorder(_gfx, x, partTop, _y);
                _y += margin.Bottom;
            }

            private void drawFooters()
            {
                if (_page.Footer == null)
                {
                    return;
                }

                var footer = _page.Footer;
                foreach (var sheet in _sheets)
                {
                    using (var gfx = XGraphics.FromPdfPage(sheet))
                    {
                        var y = Info.Height - _footerHeight + footer.Margin.Top;
                        foreach (var paragraph in footer.Paragraphs.Items)
                        {
                            Draw(gfx, paragraph, footer.Margin.Left, y, footerWidth(), Info.Height, null, HorizontalAlignment.None);
                            y += Measure(gfx, paragraph, footerWidth(), Info.Height, null, HorizontalAlignment.None);
                        }
                    }
                }
            }
        }

        private class TableLayout
        {
            private readonly Table _table;
            private readonly double[] _columns;
            private readonly double _offset;

            private TableLayout(Table table, double[] columns, double offset)
            {
                _table = table;
                _columns = columns;
                _offset = offset;
            }

            private double TableWidth => _columns.Sum();

            public static TableLayout For(Table table, double width)
            {
                var count = Math.Max(1, table.Rows.Items.Select(r => r.Cells.Items.Sum(c => Math.Max(1, c.ColSpan))).DefaultIfEmpty(1).Max());
                var given = table.ColumnAdjustment == ColumnAdjustment.AutoFitToWindow || string.IsNullOrWhiteSpace(table.ColumnWidths)
                    ? new double[0]
                    : table.ColumnWidths.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries)
                        .Select(w => double.Parse(new string(w.TakeWhile(ch => char.IsDigit(ch) || ch == '.').ToArray()), CultureInfo.InvariantCulture))
                        .ToArray();

                var columns = new double[Math.Max(count, given.Length)];
                var missing = columns.Length - given.Length;
                var share = missing > 0 ? Math.Max(0, width - given.Sum()) / missing : 0;
                for (var i = 0; i < columns.Length; i++)
                {
                    columns[i] = i < given.Length ? given[i] : share;
                }

                var tableWidth = columns.Sum();
                var offset = table.Alignment == HorizontalAlignment.Center ? Math.Max(0, (width - tableWidth) / 2)
                    : table.Alignment == HorizontalAlignment.Right ? Math.Max(0, width - tableWidth)
                    : 0;

                return new TableLayout(table, columns, offset);
            }

            public double RowHeight(XGraphics g, Row row, TextState inherited)
            {
                var height = 0d;
                foreach (var (cell, width) in cellsOf(row))
                {
                    var padding = paddingOf(cell);
                    var content = cell.Paragraphs.Items.Sum(p => Measure(g, p, width - padding.Left - padding.Right, double.MaxValue, stateOf(row, inherited), cell.Alignment));
                    height = Math.Max(height, content + padding.Top + padding.Bottom);
                }

                return height;
            }

            public void DrawRow(XGraphics g, Row row, double x, double y, double height, TextState inherited)
            {
                var left = x + _offset;
                foreach (var (cell, width) in cellsOf(row))
                {
                    var padding = paddingOf(cell);
                    var top = y + padding.Top;
                    foreach (var paragraph in cell.Paragraphs.Items)
                    {
                        Draw(g, paragraph, left + padding.Left, top, width - padding.Left - padding.Right, double.MaxValue, stateOf(row, inherited), cell.Alignment);
                        top += Measure(g, paragraph, width - padding.Left - padding.Right, double.MaxValue, stateOf(row, inherited), cell.Alignment);
                    }

                    PdfLayout.DrawBorder(g, _table.DefaultCellBorder, left, y, left + width, y + height);
                    left += width;
                }
            }

            public void DrawBorder(XGraphics g, double x, double top, double bottom)
            {
                PdfLayout.DrawBorder(g, _table.Border, x + _offset, top, x + _offset + TableWidth, bottom);
            }

            private IEnumerable<(Cell, double)> cellsOf(Row row)
            {
                var column = 0;
                foreach (var cell in row.Cells.Items)
                {
                    var span = Math.Max(1, cell.ColSpan);
                    var width = _columns.Skip(column).Take(span).Sum();
                    column += span;
                    if (width > 0)
                    {
                        yield return (cell, width);
                    }
                }
            }

            private MarginInfo paddingOf(Cell cell)
            {
                return cell.Margin ?? _table.DefaultCellPadding ?? new MarginInfo();
            }

            private TextState stateOf(Row row, TextState inherited)
            {
                var tableState = _table.DefaultCellTextState?.Over(inherited) ?? inherited;
                return row.DefaultCellTextState?.Over(tableState) ?? tableState;
            }
        }
    }
}
