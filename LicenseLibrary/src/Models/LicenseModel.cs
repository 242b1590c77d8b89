/*
 * Holds a license's fields, saves them to and loads them from an XML file, and checks them against
 * the running machine. SaveLicense joins the signed fields into one string, encrypts it with
 * EncryptionCipher and stores the result in Signature before serializing. IsLicenseValid rebuilds
 * and re-encrypts that string and compares it with the stored one, then compares HostName with
 * GetHostname and ExpiryDate with today. Changing any signed field after saving makes the
 * signature check fail.
 */
namespace LicenseLibrary.Models
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Xml.Serialization;

    public class LicenseModel
    {
        #region Public Interface

        public string Company { get; set; }

        public string HostName { get; set; }

        [DataType(DataType.Date)]
        public DateTime ExpiryDate { get; set; }

        public string LicenseID { get; set; }

        public List<Module> LicensedModules { get; set; }

        public Type LicenseType { get; set; }

        public string Signature { get; set; }

        /// <summary>
        /// Not written to the XML; LoadLicense fills it with the file name taken from the path.
        /// </summary>
        [XmlIgnore]
        public string FileName { get; set; }

        #endregion

        #region Signatures

        /// <summary>
        /// Joins the fields in a fixed order with no separators, so field order and module order
        /// both affect the result. For example, a module with Name "Core", Instances 2 and Enabled
        /// true adds "Core2True", and a null module list adds nothing.
        /// </summary>
        private string GenerateSignature()
        {
            var signature = string.Empty;

            signature += Company;
            signature += HostName;
            // The "s" sortable format does not depend on the current culture, so the same date
            // gives the same text on every machine.
            signature += ExpiryDate.ToString("s");
            signature += LicenseID;

            if (LicensedModules != null)
            {
                foreach (var module in LicensedModules)
                {
                    signature += module.Name + module.Instances + module.Enabled;
                }
            }

            // The enum is appended by member name, for example "Production", so renaming a member
            // changes every signature.
            signature += LicenseType;

            return signature;
        }

        private string EncryptSignature(string unencryptedSignature)
        {
            var passPhrase = "PASSPHRASE_PLACEHOLDER";
            return EncryptionCipher.Encrypt(unencryptedSignature, passPhrase);
        }

        /// <summary>
        /// Re-encryption only reproduces the stored value because EncryptionCipher is
        /// deterministic; a null Signature never matches.
        /// </summary>
        private bool SignatureValid()
        {
            var generatedSignature = GenerateSignature();
            var encryptedSignature = EncryptionCipher.Encrypt(generatedSignature, "PASSPHRASE_PLACEHOLDER");
            if (encryptedSignature.Equals(Signature))
            {
                return true;
            }
           
            return false;
        }

        #endregion

        #region Save and Load Routines

        public void SaveLicense(string pathToFile)
        {
            var unencryptedSignature = GenerateSignature();
            // Signing from the current field values right before serializing means the saved file
            // carries a signature that matches its own contents.
            Signature = EncryptSignature(unencryptedSignature);

            var x = new XmlSerializer(typeof(LicenseModel));
            TextWriter writer = new StreamWriter(pathToFile);
            x.Serialize(writer, this);
            writer.Close();
        }

        /// <summary>
        /// Adds the domain only when the machine name has no dot. For example, "pc1" in domain
        /// "corp.local" becomes "pc1.corp.local", while a name that already has a dot is returned
        /// unchanged.
        /// </summary>
        public static string GetHostname()
        {
            var hostname = Dns.GetHostName();
            if (!hostname.Contains("."))
            {
                var domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
                if (!string.IsNullOrEmpty(domain))
                {
                    hostname = hostname + "." + domain;
                }
            }

            return hostname;
        }

        public static LicenseModel LoadLicense(string pathToFile)
        {
            var x = new XmlSerializer(typeof(LicenseModel));
            // This runs outside the try, so a missing file raises its own exception rather than
            // the generic message below.
            var reader = new FileStream(pathToFile, FileMode.Open, FileAccess.Read, FileShare.Read);

            var licensedData = new LicenseModel();
            try
            {
                licensedData = (LicenseModel)x.Deserialize(reader);
                licensedData.FileName = Path.GetFileName(pathToFile);
                reader.Close();
            }
            catch (Exception)
            {
                reader.Close();
                // Every deserialization failure is reported as the same generic exception, without
                // the original error.
                throw new Exception("File you are attemting to load is not a valid license file or is corrupt.");
            }
            
            return licensedData;
        }

        #endregion

        #region Validation

        /// <summary>
        /// Checks run in order: signature, host name, then expiry. The first one that fails returns
        /// at once with IsValid false and its ErrorMessage.
        /// </summary>
        public IsLicenseValidResult IsLicenseValid()
        {
            var result = new IsLicenseValidResult();
            result.IsValid = false;

            if (SignatureValid())
            {
                result.IsValid = true;
            }
            else
            {
                result.IsValid = false;
                result.ErrorMessage = "Invalid license, signature missmatch. Please contact support@vendor.example for assistance.";
                return result;
            }

            var currentHostname = GetHostname();

            // The comparison is ordinal and case-sensitive, so the stored name must match
            // GetHostname exactly, including the domain part.
            if (HostName.Equals(currentHostname))
            {
                result.IsValid = true;
            }
            else
            {
                result.IsValid = false;
                result.ErrorMessage = string.Format("Invalid license, hostname ({0}) missmatch. Please contact support@vendor.example for assistance.", currentHostname);
                return result;
            }

            // Measured from today's midnight. For example, an expiry date at midnight 10 days from
            // today gives 10, and an expiry date of today gives 0, which counts as expired.
            var dateDifference = (ExpiryDate - DateTime.Today).TotalDays;
            
            if (dateDifference > 0)
            {
                result.IsValid = true;
                
                // The 30-day expiry warning takes precedence, so a demonstration license close to
                // expiry shows only the expiry warning.
                if (dateDifference <= 30)
                {
                    result.WarningMessage = string.Format("Your license for {0} will expire in {1} days on the {2}. Please contact support@vendor.example for assistance.", HostName, dateDifference, ExpiryDate.ToShortDateString());
                }
                else if (LicenseType == Type.Demonstration)
                {
                    result.WarningMessage = string.Format("This is a demonstration license. Please contact support@vendor.example for assistance.", dateDifference, ExpiryDate.ToShortDateString());
                }

                // Set for every license that passes all three checks, whether or not a warning was
                // set.
                result.LicenseStatusMessage = string.Format("Your license for {0} will expire in {1} days on the {2}. Please contact support@vendor.example for assistance.", HostName, dateDifference, ExpiryDate.ToShortDateString());
            }
            else
            {
                result.IsValid = false;
                result.ErrorMessage = "Invalid license, expired. Please contact support@vendor.example for assistance.";
                return result;
            }
            
            return result;
        }

        #endregion
    }

    /// <summary>
    /// Outcome of IsLicenseValid: ErrorMessage is set only when IsValid is false, and
    /// LicenseStatusMessage and WarningMessage are set only when it is true.
    /// </summary>
    public class IsLicenseValidResult
    {
        #region Public Interface

        public bool IsValid { get; set; }

        public string ErrorMessage { get; set; }

        public string WarningMessage { get; set; }

        public string LicenseStatusMessage { get; set; }

        #endregion
    }

    public enum Type
    {
        Demonstration,
        Production
    }
}
