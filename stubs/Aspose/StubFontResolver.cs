// Part of the Aspose.Pdf stand-in: the faces PDFsharp draws the text with, the Segoe WP faces that come
// with PDFsharp, so the output is the same on every machine. Every family resolves to them.
using PdfSharp.Fonts;
using PdfSharp.WPFonts;

namespace Aspose.Pdf
{
    internal class StubFontResolver : IFontResolver
    {
        private static readonly object Lock = new object();

        /// <summary>
        /// Installs the resolver unless the program has already given PDFsharp one.
        /// </summary>
        public static void Install()
        {
            lock (Lock)
            {
                if (GlobalFontSettings.FontResolver == null)
                {
                    GlobalFontSettings.FontResolver = new StubFontResolver();
                }
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) =>
            new FontResolverInfo(bold ? "SegoeWP-Bold" : "SegoeWP", false, italic);

        public byte[] GetFont(string faceName) =>
            faceName == "SegoeWP-Bold" ? FontDataHelper.SegoeWPBold : FontDataHelper.SegoeWP;
    }
}
