/*
 * Stores scan profiles. Profiles can be queried as an IQueryable, created, updated, deleted by id,
 * or saved as a whole set in one call.
 */
using PriraTor.WebApps.Administration.Infrastructure.Models.ScanProfiles;
using System.Collections.Generic;
using System.Linq;

namespace WelroMex.Administration.ScanProfiles
{
    public interface IScanProfileService
    {
        IQueryable<ScanProfile> GetScanProfiles();
        ScanProfile CreateScanProfile(ScanProfile scanProfile);
        /// <summary>
        /// existingId is optional and defaults to null.
        /// </summary>
        ScanProfile UpdateScanProfile(ScanProfile scanProfile, string existingId = null);
        /// <summary>
        /// Delete and bulk save report their outcome as a bool.
        /// </summary>
        bool DeleteScanProfile(string id);
        bool SaveScanProfiles(IEnumerable<ScanProfile> scanProfiles);
    }
}
