// Stand-in for Aspose.Pdf.Facades.PdfFileEditor (paid licence, not used): joining and splitting PDF files,
// done with PDFsharp. The output streams are left open.
using System.IO;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Aspose.Pdf.Facades
{
    public class PdfFileEditor
    {
        /// <summary>
        /// Writes the pages of all inputs, in order, to the output.
        /// </summary>
        public bool Concatenate(Stream[] inputStream, Stream outputStream)
        {
            using (var output = new PdfDocument())
            {
                foreach (var input in inputStream)
                {
                    using (var source = PdfReader.Open(input, PdfDocumentOpenMode.Import))
                    {
                        foreach (var page in source.Pages)
                        {
                            output.AddPage(page);
                        }
                    }
                }

                output.Save(outputStream, false);
            }

            return true;
        }

        /// <summary>
        /// Writes the pages from the first up to and including <paramref name="location"/> (counted
        /// from 1) to the output.
        /// </summary>
        public bool SplitFromFirst(Stream inputStream, int location, Stream outputStream)
        {
            return copy(inputStream, 1, location, outputStream);
        }

        /// <summary>
        /// Writes the pages from <paramref name="location"/> (counted from 1) to the last to the
        /// output.
        /// </summary>
        public bool SplitToEnd(Stream inputStream, int location, Stream outputStream)
        {
            return copy(inputStream, location, int.MaxValue, outputStream);
        }

        private static bool copy(Stream inputStream, int first, int last, Stream outputStream)
        {
            using (var source = PdfReader.Open(inputStream, PdfDocumentOpenMode.Import))
            using (var output = new PdfDocument())
            {
                for (var number = first; number <= last && number <= source.PageCount; number++)
                {
                    output.AddPage(source.Pages[number - 1]);
                }

                output.Save(outputStream, false);
            }

            return true;
        }
    }
}
