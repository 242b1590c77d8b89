/*
 * Wraps a Guid as a file id, with value equality and explicit conversions both ways.
 */
using System;

namespace PriraTor.WebApps.FileManagement
{
    /// <summary>
    /// The id of a stored file.
    /// </summary>
    public readonly struct FileId : IEquatable<FileId>
    {
        private readonly Guid _value;

        public FileId(Guid value)
        {
            _value = value;
        }

        /// <summary>
        /// Both conversions are explicit, so moving between Guid and FileId needs a cast, as in
        /// FilesystemFacade.
        /// </summary>
        public static explicit operator Guid(FileId id) => id._value;

        public static explicit operator FileId(Guid id) => new FileId(id);

        public bool Equals(FileId other) => _value.Equals(other._value);

        public override bool Equals(object obj) => obj is FileId other && Equals(other);

        public override int GetHashCode() => _value.GetHashCode();

        /// <summary>
        /// Uses format "D": 32 hex digits in hyphenated groups of 8-4-4-4-12.
        /// </summary>
        public override string ToString() => _value.ToString("D");
    }
}
