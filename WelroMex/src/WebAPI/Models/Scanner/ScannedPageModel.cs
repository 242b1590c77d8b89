namespace WelroMex.WebAPI.Models.Scanner
{
    /// <summary>
    /// One scanned page of a session: its id within the session and its size in bytes.
    /// </summary>
    public class ScannedPageModel
    {
        public string Id { get; internal set; }

        public long Size { get; internal set; }
    }
}
