namespace PriraTor.WebApps.FileManagement.Bundle.Archive.Index
{
    /// <summary>
    /// An artefact as named in the index of a bundle archive; Path is its entry.
    /// </summary>
    public class ArtefactIndexItem
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public string Path { get; set; }
    }
}
