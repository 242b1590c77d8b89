namespace WelroMex.WebAPI.Models.Scanner.Error
{
    /// <summary>
    /// The scanner is in standby; Waking tells that it is waking up, so the client may try again.
    /// </summary>
    public class ScannerInStandbyErrorModel : ErrorModel
    {
        public ScannerInStandbyErrorModel()
        {
            Message = "Scanner is in standby";
        }

        public override string Type => "ScannerInStandby";

        public bool Waking { get; set; }
    }
}
