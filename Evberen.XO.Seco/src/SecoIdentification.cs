/*
 * Key for a SECO package: the constructor fixes four read-only parts, and Equals, GetHashCode and
 * both operators compare exactly those parts, so the key works in dictionaries and sets.
 */
using System;

namespace Evberen.XO.Seco
{
    /// <summary>
    /// Identifies a SECO package by name, version, vendor and category. Two identifications are equal (also through ==)
    /// when all four parts are equal.
    /// </summary>
    public class SecoIdentification
    {
        public SecoIdentification(String name, Version version, String vendor, String category)
        {
            this.Name = name;
            this.Version = version;
            this.Vendor = vendor;
            this.Category = category;
        }

        public String Name { get; }

        public Version Version { get; }

        public String Vendor { get; }

        public String Category { get; }

        public override Boolean Equals(Object obj)
        {
            // The string parts use string ==, which is ordinal and case-sensitive. Version uses
            // System.Version's ==, which compares values, so a null part equals only null.
            return obj is SecoIdentification other && this.Name == other.Name && this.Version == other.Version && this.Vendor == other.Vendor && this.Category == other.Category;
        }

        public override Int32 GetHashCode()
        {
            // A null string part hashes like the empty string and a null Version as 0. This stays
            // consistent with Equals, because equal objects still get equal hashes.
            return (this.Name ?? "").GetHashCode() ^ (this.Version?.GetHashCode() ?? 0) ^ (this.Vendor ?? "").GetHashCode() ^ (this.Category ?? "").GetHashCode();
        }

        public static Boolean operator ==(SecoIdentification left, SecoIdentification right)
        {
            // Two nulls are equal, and a null never equals an instance; ReferenceEquals avoids
            // recursing into this operator.
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static Boolean operator !=(SecoIdentification left, SecoIdentification right)
        {
            return !(left == right);
        }
    }
}
