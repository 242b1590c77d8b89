namespace WelroMex.WebAPI.Models.Scanner.Error
{
    /// <summary>
    /// The scanner has a session of another user; TriedOverride tells that taking it over was
    /// already tried.
    /// </summary>
    public class ScannerInUseErrorModel : ErrorModel
    {
        public ScannerInUseErrorModel()
        {
            Message = "Scanner is in use by another user";
        }

        public override string Type => "ScannerInUse";

        public bool TriedOverride { get; set; }
    }
}
