// Stand-in for Android's Java binding (Mono.Android): java.util.UUID.
using System;

namespace Java.Util
{
    /// <summary>
    /// A 128-bit identifier, such as a Bluetooth service record's.
    /// </summary>
    public sealed class UUID : Java.Lang.Object
    {
        private readonly Guid value;

        private UUID(Guid value) { this.value = value; }

        /// <summary>Parses the standard form; throws <see cref="Java.Lang.IllegalArgumentException"/> on another.</summary>
        public static UUID FromString(string name)
        {
            if (!Guid.TryParse(name, out var guid))
            {
                throw new Java.Lang.IllegalArgumentException("Invalid UUID string: " + name);
            }
            return new UUID(guid);
        }

        public static UUID RandomUUID() => new UUID(Guid.NewGuid());

        public override bool Equals(object obj) => obj is UUID other && other.value == value;

        public override int GetHashCode() => value.GetHashCode();

        public override string ToString() => value.ToString("D");
    }
}
