using System;

namespace WelroMex.API.Administration.Capture.Models
{
    /// <summary>
    /// A page pool for capture devices. Used counts against Quota until Expiry is reached.
    /// </summary>
    public class CapturePool
    {
        /// <summary>
        ///     The identifier for this pool
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        ///     The end time for this pool
        /// </summary>
        public DateTimeOffset Expiry { get; set; }

        /// <summary>
        ///     If this pool has expired or not
        /// </summary>
        public bool Expired { get; set; }
        
        /// <summary>
        ///     The quota the pool allows for
        /// </summary>
        public long Quota { get; set; }

        /// <summary>
        ///     The amount used from the pool
        /// </summary>
        public long Used { get; set; }
    }
}
