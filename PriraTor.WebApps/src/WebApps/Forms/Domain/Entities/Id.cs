using System;

namespace PriraTor.WebApps.Forms.Domain.Entities
{
    /// <summary>
    /// The id of an entity of type <typeparamref name="T"/>; converts to and from its Guid.
    /// </summary>
    public readonly struct Id<T> : IEquatable<Id<T>>
    {
        public Id(Guid value)
        {
            Value = value;
        }

        public Guid Value { get; }

        public static implicit operator Guid(Id<T> id) => id.Value;

        public static implicit operator Id<T>(Guid value) => new Id<T>(value);

        public bool Equals(Id<T> other) => Value.Equals(other.Value);

        public override bool Equals(object obj) => obj is Id<T> other && Equals(other);

        public override int GetHashCode() => Value.GetHashCode();

        public override string ToString() => Value.ToString();
    }
}
