namespace WelroMex.WebAPI.Administration.ScanProfiles.Models
{
    /// <summary>
    /// The scan settings of a profile; a Dpi of 0 leaves the resolution to the scanner.
    /// </summary>
    public class ScanSettings
    {
        public enum ColourOptions
        {
            Auto,
            BlackAndWhite,
            Colour,
            Greyscale
        }

        public enum DuplexOptions
        {
            SingleSided,
            DoubleSided
        }

        public ColourOptions Colour { get; set; }

        public DuplexOptions Duplex { get; set; }

        public int Dpi { get; set; }
    }
}
