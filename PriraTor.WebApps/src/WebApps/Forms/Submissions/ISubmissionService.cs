namespace PriraTor.WebApps.Forms.Submissions
{
    /// <summary>
    /// Where the submissions of the forms pages are kept.
    /// </summary>
    public interface ISubmissionService
    {
    }

    /// <summary>
    /// Keeps submissions under a folder of the site (an app-relative path such as "~/App_Data/x").
    /// </summary>
    public class FilesystemSubmissionService : ISubmissionService
    {
        public FilesystemSubmissionService(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
