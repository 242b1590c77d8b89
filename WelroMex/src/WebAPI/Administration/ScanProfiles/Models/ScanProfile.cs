using System;

namespace WelroMex.WebAPI.Administration.ScanProfiles.Models
{
    /// <summary>
    /// A scan profile as the API answers it.
    /// </summary>
    public class ScanProfile
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public bool Default { get; set; }

        public ScanSettings ScanSettings { get; set; }
    }
}
