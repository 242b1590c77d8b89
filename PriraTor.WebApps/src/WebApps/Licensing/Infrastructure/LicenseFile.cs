/*
 * Deserialises a licence model from XML and turns the serializer's failure into the domain
 * exception.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using LicenseLibrary.Models;
using PriraTor.WebApps.Licensing.Contracts.Exceptions;

namespace PriraTor.WebApps.Licensing.Infrastructure
{
    /// <summary>
    /// Reads the licence library's XML licence format from a stream.
    /// </summary>
    public static class LicenseFile
    {
        public static LicenseModel Read(Stream stream)
        {
            try
            {
                return (LicenseModel)new XmlSerializer(typeof(LicenseModel)).Deserialize(stream);
            }
            catch (InvalidOperationException ex)
            {
                // XmlSerializer reports malformed or foreign XML as InvalidOperationException;
                // other exceptions, such as read errors on the stream, pass through unchanged.
                throw new InvalidLicenseException("File you are attemting to load is not a valid license file or is corrupt.", ex);
            }
        }
    }
}
