/*
 * Flags enum of player models, with helpers that turn a model name into one model and map a model
 * to its device API and hardware family. Only a single model value maps to a specific API or
 * family.
 */
using System;
using ZennoLix.Device;

namespace ZennoLix.Panda
{
    /// <summary>Player models the program knows. Flags, so a set of them filters players.</summary>
    [Flags]
    public enum DeviceType
    {
        None = 0,
        /// <summary>A bit of its own, so a model no profile knows fails every model filter.</summary>
        Unknown = 0x40000000,
        UNKNOWN = Unknown,
        Noah = 1,
        NoahXmp2 = 2,
        EchoP1 = 4,
        EchoP2 = 8,
        EchoG1 = 16,
        EchoG2 = 32,
        /// <summary>
        /// All six model bits together (63); filtering players on this value accepts every known
        /// model.
        /// </summary>
        DSign = Noah | NoahXmp2 | EchoP1 | EchoP2 | EchoG1 | EchoG2
    }

    public static class DeviceTypeUtility
    {
        /// <summary>A single type's name, any case; anything else is UNKNOWN.</summary>
        public static DeviceType Parse(string name)
        {
            DeviceType t;
            // IsDefined rejects combined names such as "Noah,EchoP1" (value 5) and numbers such as
            // "3", giving UNKNOWN; "1" is accepted as Noah, and "None" or "0" return None, not
            // UNKNOWN.
            if (!string.IsNullOrEmpty(name) && Enum.TryParse(name.Trim(), true, out t) && t != DeviceType.DSign
                && Enum.IsDefined(typeof(DeviceType), t))
            {
                return t;
            }
            return DeviceType.UNKNOWN;
        }

        /// <summary>
        /// Any combined value, None or Unknown falls to the default and gives DeviceApi.Unknown.
        /// </summary>
        public static DeviceApi ApiOfType(DeviceType type)
        {
            switch (type)
            {
                case DeviceType.Noah: return DeviceApi.Xmp1;
                case DeviceType.NoahXmp2:
                case DeviceType.EchoP1: return DeviceApi.Xmp2;
                case DeviceType.EchoP2:
                case DeviceType.EchoG1:
                case DeviceType.EchoG2: return DeviceApi.Adapi20Console;
                default: return DeviceApi.Unknown;
            }
        }

        public static DeviceHardwareFamily FamilyOfType(DeviceType type)
        {
            switch (type)
            {
                case DeviceType.EchoP1: return DeviceHardwareFamily.EchoP1;
                case DeviceType.EchoP2: return DeviceHardwareFamily.EchoP2;
                case DeviceType.EchoG1: return DeviceHardwareFamily.EchoG1;
                case DeviceType.EchoG2: return DeviceHardwareFamily.EchoG2;
                // Noah, NoahXmp2 and every other value share Noah_Normal.
                default: return DeviceHardwareFamily.Noah_Normal;
            }
        }
    }
}
