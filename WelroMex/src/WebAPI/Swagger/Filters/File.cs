namespace WelroMex.WebAPI.Swagger.Filters
{
    /// <summary>
    /// Stands for an uploaded file among the types of a [MultipartRequest]; MultiPartFilter documents it
    /// as a form-data file part named "file".
    /// </summary>
    public sealed class File
    {
        private File()
        {
        }
    }
}
