// Stand-in for the package (Unity Collections): a string of at most 61 UTF-8 bytes, kept by value.
using System;
using System.Text;

namespace Unity.Collections
{
    public readonly struct FixedString64Bytes : IEquatable<FixedString64Bytes>
    {
        readonly string _value;

        public FixedString64Bytes(string value)
        {
            if (Encoding.UTF8.GetByteCount(value ?? "") > 61) throw new ArgumentException("String is too long for FixedString64Bytes");
            _value = value ?? "";
        }

        /// <summary>The length in UTF-8 bytes.</summary>
        public int Length => Encoding.UTF8.GetByteCount(_value ?? "");

        public override string ToString() => _value ?? "";
        public bool Equals(FixedString64Bytes o) => ToString() == o.ToString();
        public override bool Equals(object o) => o is FixedString64Bytes f && Equals(f);
        public override int GetHashCode() => ToString().GetHashCode();
        public static implicit operator FixedString64Bytes(string s) => new FixedString64Bytes(s);
    }
}
