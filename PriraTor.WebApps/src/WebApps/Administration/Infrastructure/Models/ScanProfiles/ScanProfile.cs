using System;

namespace PriraTor.WebApps.Administration.Infrastructure.Models.ScanProfiles
{
    /// <summary>
    /// A named set of scan settings kept in the site settings; the Default profile is offered where a
    /// page names none.
    /// </summary>
    public class ScanProfile
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public bool Default { get; set; }

        public ScanSettings ScanSettings { get; set; } = new ScanSettings();
    }

    /// <summary>
    /// How a profile scans; a Dpi of 0 leaves the resolution to the scanner.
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
