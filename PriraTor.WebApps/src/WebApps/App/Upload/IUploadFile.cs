namespace PriraTor.WebApps.App.Upload
{
    /// <summary>
    /// A file in an upload session: its name and its length in bytes.
    /// </summary>
    public interface IUploadFile
    {
        string Name { get; }

        long Length { get; }
    }

    public class SessionFile : IUploadFile
    {
        public SessionFile(string name, long length)
        {
            Name = name;
            Length = length;
        }

        public string Name { get; }

        public long Length { get; }
    }
}
