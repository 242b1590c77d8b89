using System;

namespace PriraTor.WebApps.Capture.Devices
{
    /// <summary>
    /// The id of a registered capture device. As a string it is the GUID in "D" form, as carried in
    /// the capture device claim.
    /// </summary>
    public readonly struct DeviceId : IEquatable<DeviceId>
    {
        private readonly Guid _value;

        public DeviceId(Guid value)
        {
            _value = value;
        }

        public static explicit operator Guid(DeviceId id) => id._value;

        public static explicit operator DeviceId(Guid id) => new DeviceId(id);

        public static explicit operator string(DeviceId id) => id.ToString();

        public static explicit operator DeviceId(string id) => new DeviceId(Guid.Parse(id));

        public static bool operator ==(DeviceId left, DeviceId right) => left.Equals(right);

        public static bool operator !=(DeviceId left, DeviceId right) => !left.Equals(right);

        public bool Equals(DeviceId other) => _value.Equals(other._value);

        public override bool Equals(object obj) => obj is DeviceId other && Equals(other);

        public override int GetHashCode() => _value.GetHashCode();

        public override string ToString() => _value.ToString("D");
    }
}
