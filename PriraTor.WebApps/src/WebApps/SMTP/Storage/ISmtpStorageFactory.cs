namespace PriraTor.WebApps.SMTP.Storage
{
    /// <summary>
    /// Gives the SMTP server a storage for each message it accepts.
    /// </summary>
    public interface ISmtpStorageFactory
    {
        SmtpStorage Create();
    }
}
