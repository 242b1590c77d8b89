namespace WelroMex.New_Core.Interfaces.Services
{
    /// <summary>
    /// Both types declare no members.
    /// </summary>
    public class ScanDriverConfiguration
    {

    }

    public class ScannerListener
    {
    }
}
