namespace WelroMex.Controllers.Upload
{
    /// <summary>
    /// Creates the PDF documents that the site lays out (the submitted form PDF).
    /// </summary>
    public class DocumentFactory
    {
        public Aspose.Pdf.Document CreateDocument()
        {
            return new Aspose.Pdf.Document();
        }
    }
}
