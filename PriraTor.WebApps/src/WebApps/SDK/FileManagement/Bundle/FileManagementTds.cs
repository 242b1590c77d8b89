/*
 * Groups a single string constant, reached as FileManagementTds.Constants.ArtefactTypes.Thumbnail,
 * that marks an artefact as a thumbnail.
 */
namespace PriraTor.WebApps.SDK.FileManagement.Bundle
{
    /// <summary>
    /// Names used in stored bundles.
    /// </summary>
    public static class FileManagementTds
    {
        public static class Constants
        {
            public static class ArtefactTypes
            {
                public const string Thumbnail = "http://ewa.prirator.com.au/bundle/artefacts/type/thumbnail";
            }
        }
    }
}
