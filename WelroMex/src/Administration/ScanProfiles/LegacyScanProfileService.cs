/*
 * Reads and changes the scan profile list held in SettingsManager's cached settings. Reads return
 * the cached list as a queryable without locking. Every change locks the settings manager
 * instance, edits the cached list, and writes the whole settings file before the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriraTor.WebApps.Administration.Infrastructure.Models.ScanProfiles;
using Serilog;

namespace WelroMex.Administration.ScanProfiles
{
    /// <summary>
    /// Scan profiles kept in the site settings (settings.xml); every change is saved at once.
    /// </summary>
    public class LegacyScanProfileService : IScanProfileService
    {
        private readonly ILogger _logger = Log.ForContext<LegacyScanProfileService>();
        private readonly SettingsManager _settings;

        public LegacyScanProfileService(SettingsManager settings)
        {
            _settings = settings;
        }

        public IQueryable<ScanProfile> GetScanProfiles()
        {
            // Wraps the cached list itself, so later changes to it show through, and queries run
            // against it in memory.
            return _settings.Cached.ScanProfiles.AsQueryable();
        }

        public ScanProfile CreateScanProfile(ScanProfile scanProfile)
        {
            // Locking the shared SettingsManager orders changes made through this service; Save's
            // own semaphore only orders the file writes.
            lock (_settings)
            {
                _settings.Cached.ScanProfiles.Add(scanProfile);
                save();
            }

            return scanProfile;
        }

        /// <summary>
        /// Replaces the profile stored under existingId, or under the profile's own id when none is
        /// given; null when there is no such profile.
        /// </summary>
        public ScanProfile UpdateScanProfile(ScanProfile scanProfile, string existingId = null)
        {
            // When existingId is given, the profile may carry a new id: it replaces whatever is
            // stored under the old one.
            var id = existingId == null ? scanProfile.Id : parse(existingId);
            lock (_settings)
            {
                // Only the first profile with a matching id is replaced.
                var index = _settings.Cached.ScanProfiles.FindIndex(p => p.Id == id);
                if (index < 0)
                {
                    return null;
                }

                _settings.Cached.ScanProfiles[index] = scanProfile;
                save();
            }

            return scanProfile;
        }

        public bool DeleteScanProfile(string id)
        {
            lock (_settings)
            {
                var profileId = parse(id);
                // Removes every profile with that id, and writes the file only when something was
                // removed.
                var removed = _settings.Cached.ScanProfiles.RemoveAll(p => p.Id == profileId) > 0;
                if (removed)
                {
                    save();
                }

                return removed;
            }
        }

        public bool SaveScanProfiles(IEnumerable<ScanProfile> scanProfiles)
        {
            lock (_settings)
            {
                // The given profiles replace the list wholesale, so any profile not passed in is
                // dropped.
                _settings.Cached.ScanProfiles = scanProfiles.ToList();
                save();
            }

            _logger.Information("Saved {count} scan profiles", _settings.Cached.ScanProfiles.Count);
            return true;
        }

        /// <summary>
        /// An id that is no Guid names no profile.
        /// </summary>
        private static Guid? parse(string id)
        {
            return Guid.TryParse(id, out var guid) ? guid : (Guid?)null;
        }

        private void save()
        {
            // Waits for the file write while the caller still holds the lock, so the saved file
            // matches the list as changed; a failed write throws out of the change method.
            _settings.Save().ConfigureAwait(false).GetAwaiter().GetResult();
        }
    }
}
