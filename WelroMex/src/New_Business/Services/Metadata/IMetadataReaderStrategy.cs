/*
 * Reads a platform SessionInfo model from a given Stream.
 */
using System.IO;
using PriraTor.WebApps.Forms.Sessions.Serialization;

namespace WelroMex.New_Business.Services.Metadata
{
    public interface IMetadataReaderStrategy
    {
        SessionInfo GetSessionInfoModel(Stream fs);
    }
}
