using System;
using System.IO;
using System.Text;
using PriraTor.WebApps.FileManagement;

namespace PriraTor.WebApps.Indexing.PreProcessor.OCR
{
    /// <summary>
    /// Decides whether a file needs text recognition.
    /// </summary>
    public interface IOcrStageValidator
    {
        bool RequiresAction(IFile file);
    }

    /// <summary>
    /// A PDF needs recognition when it holds no text yet: none of its pages uses a font.
    /// </summary>
    public class OcrStageValidator : IOcrStageValidator
    {
        public bool RequiresAction(IFile file)
        {
            if (file?.Subject == null || !file.Subject.Exists)
                return false;
            if (!string.Equals(Path.GetExtension(file.Subject.Name), ".pdf", StringComparison.OrdinalIgnoreCase))
                return false;

            using (var content = file.Subject.Open())
            using (var buffer = new MemoryStream())
            {
                content.CopyTo(buffer);
                var text = Encoding.ASCII.GetString(buffer.ToArray());
                return text.IndexOf("/Font", StringComparison.Ordinal) < 0;
            }
        }
    }

    /// <summary>
    /// Where the recognition engine finds its language data: the "ocr" folder beside the
    /// application, unless the OCR_DATA environment variable names another.
    /// </summary>
    public static class Configuration
    {
        public static string Path => Environment.GetEnvironmentVariable("OCR_DATA")
                                     ?? System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ocr");
    }
}
