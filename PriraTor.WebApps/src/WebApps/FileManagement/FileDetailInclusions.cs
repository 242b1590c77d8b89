namespace PriraTor.WebApps.FileManagement
{
    /// <summary>
    /// The parts of a file to load besides its subject; every part is loaded unless it is set to
    /// false, and a part left out reads as empty.
    /// </summary>
    public class FileDetailInclusions
    {
        public static FileDetailInclusions All => new FileDetailInclusions();

        public bool Artefacts { get; set; } = true;

        public bool Attachments { get; set; } = true;

        public bool History { get; set; } = true;

        public bool Metadata { get; set; } = true;
    }
}
