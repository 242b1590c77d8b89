namespace PriraTor.WebApps.FileManagement
{
    /// <summary>
    /// The parts of a file to load besides its subject; a part left out reads as empty.
    /// </summary>
    public class FileDetailInclusions
    {
        public static FileDetailInclusions All => new FileDetailInclusions
        {
            Artefacts = true,
            Attachments = true,
            History = true,
            Metadata = true
        };

        public bool Artefacts { get; set; }

        public bool Attachments { get; set; }

        public bool History { get; set; }

        public bool Metadata { get; set; }
    }
}
