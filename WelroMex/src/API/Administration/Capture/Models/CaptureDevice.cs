/*
 * Describes one registered capture device; LastConnected is nullable, so it may hold no connection
 * time.
 */
using System;

namespace WelroMex.API.Administration.Capture.Models
{
    public class CaptureDevice
    {
        public Guid Id { get; set; }
        
        public string Serial { get; set; }
        
        public DateTimeOffset? LastConnected { get; set; }

        public string Type { get; set; }
    }
}
