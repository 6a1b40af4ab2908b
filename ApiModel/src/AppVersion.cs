/*
 * Wraps a dotted version string as its split parts and orders two versions by comparing those
 * parts numerically from left to right, treating missing trailing parts as zero; the object
 * overload, static Compare, Equals and the operators all route to the typed CompareTo.
 */
using System;

namespace ApiModel
{
    public class AppVersion : IComparable, IComparable<AppVersion>
    {
        public string[] VersionParts { get; set; }

        /// <summary>
        /// Parts are not parsed here but only when compared, so a non-numeric part makes the
        /// comparison throw.
        /// </summary>
        public AppVersion(string v)
        {
            VersionParts = v.Split('.');
        }

        public int CompareTo(AppVersion other)
        {
            if (other == null)
                return 1;

            if (VersionParts.Equals(other.VersionParts))
                return 0;

            int count = Math.Max(VersionParts.Length, other.VersionParts.Length);
            for (int x = 0; x < count; x++)
            {
                int left = x < VersionParts.Length ? int.Parse(VersionParts[x]) : 0;
                int right = x < other.VersionParts.Length ? int.Parse(other.VersionParts[x]) : 0;
                if (left > right)
                    return 1;

                if (left < right)
                    return -1;
            }

            return 0;
        }

        public int CompareTo(object obj)
        {
            if (obj == null)
                return 1;

            AppVersion other = obj as AppVersion;
            if (other == null)
                throw new ArgumentException("A AppVersion object is required for comparison.", "obj");

            return CompareTo(other);
        }

        public override int GetHashCode()
        {
            // equal versions ("1.2" and "1.2.0") hash alike: trailing zero parts are left out
            int count = VersionParts.Length, hash = 0;
            while (count > 1 && int.Parse(VersionParts[count - 1]) == 0)
                count--;
            for (int x = 0; x < count; x++)
                hash = hash * 31 + int.Parse(VersionParts[x]);
            return hash;
        }

        public static int Compare(AppVersion left, AppVersion right)
        {
            // Two nulls count as equal and a null left sorts first; a null right reaches
            // CompareTo, which returns 1.
            if (object.ReferenceEquals(left, right))
                return 0;

            if (left is null)
                return -1;

            return left.CompareTo(right);
        }

        public override bool Equals(object obj)
        {
            AppVersion other = obj as AppVersion;
            if (other is null)
                return false;

            return CompareTo(other) == 0;
        }

        public static bool operator ==(AppVersion left, AppVersion right)
        {
            if (left is null)
                return right is null;

            return left.Equals(right);
        }

        public static bool operator !=(AppVersion left, AppVersion right)
        {
            return !(left == right);
        }

        public static bool operator <(AppVersion left, AppVersion right)
        {
            return Compare(left, right) < 0;
        }

        public static bool operator >(AppVersion left, AppVersion right)
        {
            return Compare(left, right) > 0;
        }
    }

}
