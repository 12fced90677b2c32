/*
 * Reads player families from a configuration XML stream into a pool keyed by device type, and
 * answers lookups against it. GetProfilePool rewinds the stream and walks every family and player
 * in the sign namespace. For each player it stores one PlayerProfile holding the family's UUID
 * prefix, the player's compatible model names and an optional layout size. After construction the
 * pool is only read: GetPlayerProfile looks up by type, and GetDeviceType maps a model name back
 * to a type.
 */
using ZennoLix.Panda;
using ZennoLix.Panda.Configuration;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Drawing;
using System.IO;

namespace ZennoLix.Sign.Manager.Configuration
{
    public class PlayerProfilePool
    {
        public static PlayerProfilePool GetProfilePool(Stream xml)
        {
            PlayerProfilePool xplayerProfilePool = new PlayerProfilePool();

            // Rewinding lets the same stream be parsed more than once, so the stream must be
            // seekable.
            xml.Seek(0, SeekOrigin.Begin);

            XmlDocument xcfgdoc = new XmlDocument();
            xcfgdoc.XmlResolver = null;
            xcfgdoc.Load(xml);

            XmlNamespaceManager xns = new XmlNamespaceManager(xcfgdoc.NameTable);
            xns.AddNamespace("sign", xml_namespace);

            foreach (XmlNode xplayerFamily in xcfgdoc.DocumentElement.SelectNodes("sign:playerprofile/sign:family", xns))
            {
                string strUUID_Prefix = xplayerFamily.Attributes["uuidPrefix"].Value;

                foreach (XmlNode xplayer in xplayerFamily.SelectNodes("sign:player", xns))
                {
                    // Enum.Parse is case-sensitive here and throws on a value that is not a
                    // DeviceType member, which aborts the whole load.
                    DeviceType deviceType = (DeviceType)Enum.Parse(typeof(DeviceType), xplayer.Attributes["internalType"].Value, false);

                    List<string> compatibleModels = new List<string>();

                    foreach (XmlNode xmodel in xplayer.SelectNodes("sign:compatibilty/sign:model", xns))
                    {
                        compatibleModels.Add(xmodel.InnerText);
                    }

                    var profile = new Profile(strUUID_Prefix, deviceType, compatibleModels.ToArray(), false, false, new Content(), new Dictionary<string, ModuleGroup>());

                    XmlNode xlayout = xplayer.SelectSingleNode("sign:layout", xns);
                    // A player without a layout element keeps Size.Empty, which is 0 x 0.
                    Size size = Size.Empty;
                    if (xlayout != null)
                    {
                        size = new Size(Convert.ToInt32(xlayout.Attributes["width"].Value), Convert.ToInt32(xlayout.Attributes["height"].Value));
                    }
                    // TryAdd keeps the first player read for a device type, so a later player with
                    // the same internalType is dropped without error.
                    xplayerProfilePool._dicProfile.TryAdd(deviceType, new PlayerProfile(profile, size));
                }
            }
            return xplayerProfilePool;
        }

        static readonly string xml_namespace = "urn:schemas-signapps-conf-1-0";
        /// <summary>
        /// Filled only inside GetProfilePool and read afterwards.
        /// </summary>
        private ConcurrentDictionary<DeviceType, PlayerProfile> _dicProfile = new ConcurrentDictionary<DeviceType, PlayerProfile>();

        private PlayerProfilePool()
        {

        }
        public PlayerProfile[] Profiles
        {
            get
            {
                // Returns a snapshot copy, so later changes to the dictionary do not affect an
                // array already handed out.
                return _dicProfile.Values.ToArray();
            }
        }
        public PlayerProfile GetPlayerProfile(DeviceType deviceType)
        {
            PlayerProfile profile;
            if (_dicProfile.TryGetValue(deviceType, out profile))
            {
                return profile;
            }
            return null;
        }
        /// <summary>
        /// The comparison is case-insensitive through ToUpperInvariant, so "abc-1" matches a listed
        /// "ABC-1". The first matching entry wins, and the enumeration order of the dictionary is
        /// unspecified. A null model name or a null list entry throws inside the loop, and the
        /// catch skips that entry. An empty listed model never counts as a match because of the
        /// IsNullOrEmpty test.
        /// </summary>
        public DeviceType GetDeviceType(string modelname)
        {
            foreach (var type in _dicProfile)
            {
                try
                {
                    if (!string.IsNullOrEmpty(
                        type.Value.Profile.CompatibleModels.FirstOrDefault(profilemodel => profilemodel.ToUpperInvariant() == modelname.ToUpperInvariant()))
                    )
                    {
                        return type.Value.Profile.InternalType;
                    }
                }
                catch (NullReferenceException) { }
            }
            // Reached when no pooled profile lists the name, so the name itself is parsed as a
            // type.
            return DeviceTypeUtility.Parse(modelname);
        }
    }
    public class PlayerProfile
    {
        public Profile Profile { get; private set; }
        public Size Layout { get; private set; }


        internal PlayerProfile(Profile profile, Size layout)
        {
            Profile = profile;
            Layout = layout; 
        }
    }
}
