// Part of the Aspose.Pdf stand-in: the TrueType faces PDFsharp draws the text with, taken from the fonts
// installed on this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Fonts;

namespace Aspose.Pdf
{
    /// <summary>
    /// Gives PDFsharp the sans-serif TrueType faces installed on this machine (Arial under Windows,
    /// Liberation Sans or DejaVu Sans elsewhere). Every family name resolves to that face; a missing
    /// bold or italic face is simulated from the regular one.
    /// </summary>
    internal class StubFontResolver : IFontResolver
    {
        private static readonly object Lock = new object();

        private static readonly string[][] Candidates =
        {
            new[] {"arial.ttf", "LiberationSans-Regular.ttf", "DejaVuSans.ttf"},
            new[] {"arialbd.ttf", "LiberationSans-Bold.ttf", "DejaVuSans-Bold.ttf"},
            new[] {"ariali.ttf", "LiberationSans-Italic.ttf", "DejaVuSans-Oblique.ttf"},
            new[] {"arialbi.ttf", "LiberationSans-BoldItalic.ttf", "DejaVuSans-BoldOblique.ttf"}
        };

        private readonly Lazy<IDictionary<string, string>> _files = new Lazy<IDictionary<string, string>>(findFonts);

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

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            var wanted = (bold ? 1 : 0) + (italic ? 2 : 0);
            var face = faceFor(wanted);
            if (face != null)
            {
                return new FontResolverInfo(face);
            }

            face = faceFor(0) ?? throw new InvalidOperationException("No sans-serif TrueType font is installed on this machine");
            return new FontResolverInfo(face, bold, italic);
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(_files.Value[faceName]);
        }

        private string faceFor(int style)
        {
            return Candidates[style].FirstOrDefault(name => _files.Value.ContainsKey(name));
        }

        private static IDictionary<string, string> findFonts()
        {
            var wanted = new HashSet<string>(Candidates.SelectMany(c => c), StringComparer.OrdinalIgnoreCase);
            var found = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var folders = new[]
            {
                Environment.GetFolderPath(Environment.SpecialFolder.Fonts),
                "/usr/share/fonts",
                "/usr/local/share/fonts",
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".fonts")
            };

            foreach (var folder in folders.Where(f => !string.IsNullOrEmpty(f) && Directory.Exists(f)))
            {
                foreach (var file in Directory.EnumerateFiles(folder, "*.ttf", SearchOption.AllDirectories))
                {
                    var name = Path.GetFileName(file);
                    if (wanted.Contains(name) && !found.ContainsKey(name))
                    {
                        found.Add(name, file);
                    }
                }
            }

            // Keyed by the candidate spelling so lookups by candidate name succeed.
            return Candidates.SelectMany(c => c)
                .Where(found.ContainsKey)
                .ToDictionary(name => name, name => found[name]);
        }
    }
}
