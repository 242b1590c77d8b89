using System;

namespace WelroMex.New_Business.Types.Form.Bundle
{
    /// <summary>
    /// Optional information that describes a bundle
    /// </summary>
    public interface IBundleInfo
    {
        /// <summary>
        /// Date bundle was last written to 
        /// </summary>
        DateTime LastWrite { get; set; }

        /// <summary>
        /// The date a bundle was created
        /// </summary>
        DateTime Created { get; set; }

        /// <summary>
        /// Associated indexing item ID
        /// </summary>
        string Id { get; set; }

        /// <summary>
        /// Associated page used for indexing
        /// </summary>
        string Page { get; set; }

        /// <summary>
        /// Associated indexing user
        /// </summary>
        string User { get; set; }

        /// <summary>
        /// Associated bundle version
        /// </summary>
        string BundleVersion { get; set; }
    }
}
