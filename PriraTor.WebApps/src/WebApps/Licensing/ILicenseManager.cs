using System.IO;

namespace PriraTor.WebApps.Licensing
{
    /// <summary>
    /// Holds the product licence of this instance and what it allows.
    /// </summary>
    public interface ILicenseManager
    {
        /// <summary>
        /// The loaded licence; null until a licence file has been loaded.
        /// </summary>
        License License { get; }

        ILicenseStatus Status { get; }

        /// <summary>
        /// Reads a licence file and checks it; a file that is no licence is refused with an
        /// <see cref="Contracts.Exceptions.InvalidLicenseException"/> and the current licence stays.
        /// </summary>
        void Load(Stream licenseFile);

        /// <summary>
        /// The licensed module of this name, if the licence is valid and lists it.
        /// </summary>
        bool TryGetModule(string name, out Module module);
    }

    public interface ILicenseStatus
    {
        bool Found { get; }

        bool Valid { get; }

        bool Expired { get; }

        bool Demonstration { get; }
    }
}
