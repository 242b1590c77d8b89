namespace PriraTor.WebApps.Capture.Devices
{
    /// <summary>
    /// A capture device registered with this instance by its serial number.
    /// </summary>
    public interface IDevice
    {
        DeviceId Id { get; }

        string Serial { get; }
    }
}
