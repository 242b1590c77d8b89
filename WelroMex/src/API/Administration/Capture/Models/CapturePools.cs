/*
 * Wraps capture pools and records whether expired pools were included.
 */
namespace WelroMex.API.Administration.Capture.Models
{
    public class CapturePools
    {
        public bool IncludesExpired { get; set; }
        
        public CapturePool[] Pools { get; set; }
    }
}
