/*
 * Enums for device APIs and hardware families, and a firmware version parsed from dotted numbers
 * and compared numerically part by part. A missing part counts as zero, so versions of different
 * lengths compare as if padded with zeros.
 */
using System;
using System.Globalization;
using System.Linq;

namespace ZennoLix.Device
{
    public enum DeviceApi { Unknown, Xmp1, Xmp2, Adapi20Console }

    public enum DeviceHardwareFamily { Noah_Normal, EchoP1, EchoP2, EchoG1, EchoG2 }

    /// <summary>A firmware version of dotted numbers, compared part by part.</summary>
    public class DeviceVersion : IComparable<DeviceVersion>
    {
        /// <summary>
        /// Has no parts, so it equals "0" and "0.0" when compared and prints as "".
        /// </summary>
        public static readonly DeviceVersion Empty = new DeviceVersion(new int[0]);
        private readonly int[] _parts;

        private DeviceVersion(int[] parts)
        {
            _parts = parts;
        }

        /// <summary>Null when the text isn't dotted numbers.</summary>
        public static DeviceVersion Parse(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            var parts = text.Trim().Split('.');
            var n = new int[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                // NumberStyles.None allows digits only, so "-1", "1. 2", "1..2" and a part above
                // int.MaxValue all give null.
                if (!int.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out n[i])) return null;
            }
            return new DeviceVersion(n);
        }

        public int CompareTo(DeviceVersion other)
        {
            if (other == null) return 1;
            // Example: "1.2" against "1.10" compares 2 with 10 and is lower; "1.2" against "1.2.0"
            // reads the missing part as 0 and is equal.
            for (int i = 0; i < Math.Max(_parts.Length, other._parts.Length); i++)
            {
                int a = i < _parts.Length ? _parts[i] : 0, b = i < other._parts.Length ? other._parts[i] : 0;
                if (a != b) return a.CompareTo(b);
            }
            return 0;
        }

        /// <summary>
        /// The left operand must not be null, since CompareTo is called on it; a null right operand
        /// counts as lower.
        /// </summary>
        public static bool operator <(DeviceVersion a, DeviceVersion b) { return a.CompareTo(b) < 0; }
        public static bool operator >(DeviceVersion a, DeviceVersion b) { return a.CompareTo(b) > 0; }

        public override string ToString()
        {
            // Leading zeros are dropped, so "01.2" prints as "1.2".
            return string.Join(".", _parts.Select(p => p.ToString(CultureInfo.InvariantCulture)));
        }
    }
}
