using System;
using System.Collections.Generic;
using System.Linq;

namespace ZennoLix.Panda.Configuration
{
    public class Content
    {
    }

    public class ModuleGroup
    {
    }

    /// <summary>
    /// A player family's profile. The uuid prefix is the leading hex digits of the family's player ids
    /// ("6d33fe72-05fa"); FamilyUuid is that prefix padded with zeros, FamilyUuidPrefixByteCount its byte count.
    /// </summary>
    public class Profile
    {
        public Profile(string uuidPrefix, DeviceType internalType, string[] compatibleModels, bool a, bool b, Content content, Dictionary<string, ModuleGroup> modules)
        {
            var hex = new string((uuidPrefix ?? string.Empty).Where(Uri.IsHexDigit).ToArray());
            if (hex.Length > 32) hex = hex.Substring(0, 32);
            FamilyUuidPrefixByteCount = hex.Length / 2;
            FamilyUuid = Guid.ParseExact(hex.PadRight(32, '0'), "N");
            InternalType = internalType;
            CompatibleModels = compatibleModels ?? new string[0];
        }

        public DeviceType InternalType { get; private set; }
        public IEnumerable<string> CompatibleModels { get; private set; }
        public Guid FamilyUuid { get; private set; }
        public int FamilyUuidPrefixByteCount { get; private set; }
    }
}
