/*
 * Device list response with the registered count, a nullable limit, the devices and an enabled
 * flag.
 */
namespace WelroMex.API.Administration.Capture.Models
{
    public class CaptureDevices
    {
        public int? Limit { get; set; }
    
        public int Registered { get; set; }
        
        public CaptureDevice[] Devices { get; set; }
        
        public bool Enabled { get; set; }
    }
}
