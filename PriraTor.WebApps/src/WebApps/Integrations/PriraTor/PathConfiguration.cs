namespace PriraTor.WebApps.Integrations.PriraTor
{
    /// <summary>
    /// The folders of a PriraTor server where processed files are looked for, best first:
    /// completed, additional, predefined, then not found.
    /// </summary>
    public class PathConfiguration
    {
        public string CompletedPath { get; set; }

        public string AdditionalPath { get; set; }

        public string PredefinedPath { get; set; }

        public string NotFoundPath { get; set; }

        public PathResolutionStrategy PathResolutionStrategy { get; set; }
    }

    public enum PathResolutionStrategy
    {
        /// <summary>
        /// The files are looked for in the folders themselves, under their own names.
        /// </summary>
        Direct
    }
}
