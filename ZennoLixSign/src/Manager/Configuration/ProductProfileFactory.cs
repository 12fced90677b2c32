/*
 * Builds the configuration of one named product from the configuration XML, resolving its players
 * against an already built PlayerProfilePool. GetProfile finds the first product whose productname
 * matches and copies its filter key, upgrade code and update file name into a ProductProfile. It
 * then adds players from the modelList: each player element expands into one entry per compatible
 * model of its pooled type, and each model element becomes one entry typed through
 * PlayerProfilePool.GetDeviceType. AddPlayer drops entries whose type resolves to UNKNOWN. Any
 * exception during building yields a NullProductProfile with empty values instead.
 */
using ZennoLix.Panda;
using System;
using System.Linq;
using System.Xml;
using System.Collections.Generic;
using System.IO;

namespace ZennoLix.Sign.Manager.Configuration
{
    public static class ProductProfileFactory
    {
        static readonly string xml_namespace = "urn:schemas-signapps-conf-1-0";

        /// <summary>
        /// The stream is rewound first and so must be seekable, and profilePool should come from
        /// the same configuration so that device types resolve.
        /// </summary>
        public static IProductProfile GetProfile(Stream xml, string productName, PlayerProfilePool profilePool)
        {
            xml.Seek(0, SeekOrigin.Begin);

            XmlDocument xcfgdoc = new XmlDocument();
            xcfgdoc.XmlResolver = null;
            xcfgdoc.Load(xml);

            XmlNamespaceManager xns = new XmlNamespaceManager(xcfgdoc.NameTable);
            xns.AddNamespace("sign", xml_namespace);

            // A null productName matches only an empty productname element.
            string wantedName = productName ?? string.Empty;
            XmlNode xmatched_product = null;
            foreach (XmlNode xproduct in xcfgdoc.DocumentElement.SelectNodes("sign:productList/sign:product", xns))
            {
                bool matches = false;
                // A product may list several productname elements, and any exact, case-sensitive
                // match selects it. The first matching product in document order wins.
                foreach (XmlNode xname in xproduct.SelectNodes("sign:profile/sign:productname", xns))
                {
                    if (xname.InnerText == wantedName)
                    {
                        matches = true;
                        break;
                    }
                }
                if (matches)
                {
                    xmatched_product = xproduct;
                    break;
                }
            }
            // When no product matched, xmatched_product is null and the first call below
            // throws, which lands in the catch. A missing templatefilterkey, upgradecode,
            // updatexmlfilename or modelList, or an upgradecode that is not a GUID, does the same.
            try
            {
                XmlNode xmatched_product_profile = xmatched_product.SelectSingleNode("sign:profile", xns);
                ProductProfile product = new ProductProfile()
                {
                    ProductName = productName,
                    TemplateFilterKey = xmatched_product_profile.SelectSingleNode("sign:templatefilterkey", xns).InnerText,
                    UpgradeCode = Guid.Parse(xmatched_product_profile.SelectSingleNode("sign:upgradecode", xns).InnerText),
                    UpdateXMLFileName = xmatched_product_profile.SelectSingleNode("sign:updatexmlfilename", xns).InnerText
                };

                XmlNode xallowed_model_list = xmatched_product.SelectSingleNode("sign:modelList", xns);

                // Player elements are processed before model elements, so their entries come first
                // in PlayerProfiles.
                foreach (XmlNode xallowed_type in xallowed_model_list.SelectNodes("sign:player", xns))
                {
                    DeviceType deviceType = DeviceType.UNKNOWN;
                    // A missing internalType attribute leaves UNKNOWN, so the element is skipped
                    // rather than failing the build.
                    if (xallowed_type.Attributes["internalType"] != null)
                    {
                        deviceType = DeviceTypeUtility.Parse(xallowed_type.Attributes["internalType"].Value);
                    }
                    if (DeviceType.UNKNOWN != deviceType)
                    {
                        PlayerProfile playerProfile = profilePool.GetPlayerProfile(deviceType);
                        if (playerProfile != null)
                        {
                            // For example, a pooled type listing three compatible models adds
                            // three entries, each named after one model and sharing the same
                            // PlayerProfile.
                            foreach (string modelname in playerProfile.Profile.CompatibleModels)
                            {
                                product.AddPlayer(new PlayerProfileForProduct()
                                {
                                    Name = modelname,
                                    PlayerProfile = profilePool.GetPlayerProfile(deviceType)
                                }
                                );
                            }
                        }
                    }
                }

                foreach (XmlNode xallowed_mode in xallowed_model_list.SelectNodes("sign:model", xns))
                {
                    // A missing name attribute leaves an empty name, which still goes through
                    // GetDeviceType and its fallback parse.
                    string name = string.Empty;
                    if (xallowed_mode.Attributes["name"] != null)
                    {
                        name = xallowed_mode.Attributes["name"].Value;
                    }
                    // If the name resolves to a type the pool lacks, PlayerProfile is null,
                    // DeviceType reports UNKNOWN and AddPlayer drops the entry. The
                    // modeldescroption element is required, however: without it the lookup throws
                    // and the whole result becomes a NullProductProfile.
                    product.AddPlayer(new PlayerProfileForProduct()
                    {
                        Name = name,
                        PlayerProfile = profilePool.GetPlayerProfile(profilePool.GetDeviceType(name)),
                        Description = xallowed_mode.SelectSingleNode("sign:modeldescroption", xns).InnerText
                    }
                    );
                }
                return product;
            }
            catch
            {
                // Every exception is caught, so callers see empty values rather than an error.
                return new NullProductProfile();
            }
        }
    }
    /// <summary>
    /// Its setters and AddPlayer are internal, so only code in this assembly such as GetProfile can
    /// fill it.
    /// </summary>
    class ProductProfile : IProductProfile
    {
        public string ProductName { get; internal set; }
        public string TemplateFilterKey { get; internal set; }
        public Guid UpgradeCode { get; internal set; }
        public string UpdateXMLFileName { get; internal set; }
        public PlayerProfileForProduct[] PlayerProfiles
        {
            get
            {
                return _players.ToArray();
            }
        }

        private List<PlayerProfileForProduct> _players = new List<PlayerProfileForProduct>();

        internal void AddPlayer(PlayerProfileForProduct player)
        {
            // Filters out entries with no pooled profile or with a profile whose InternalType is
            // UNKNOWN. Duplicate entries are not removed.
            if (player.DeviceType != DeviceType.UNKNOWN)
            {
                _players.Add(player);
            }
        }
        public ProductProfile()
        {

        }
    }
    /// <summary>
    /// Returned when no usable product is found, so callers can read empty values instead of
    /// handling null.
    /// </summary>
    class NullProductProfile : IProductProfile
    {
        public string ProductName
        {
            get
            {
                return string.Empty;
            }
        }
        public string TemplateFilterKey
        {
            get
            {
                return string.Empty;
            }
        }

        public Guid UpgradeCode
        {
            get
            {
                return Guid.Empty;
            }
        }

        public string UpdateXMLFileName
        {
            get
            {
                return string.Empty;
            }
        }

        public PlayerProfileForProduct[] PlayerProfiles
        {
            get
            {
                // Returns a new empty array on each call.
                return new List<PlayerProfileForProduct>().ToArray();
            }
        }
    }
    public class PlayerProfileForProduct
    {
        public PlayerProfile PlayerProfile;
        public string Name;
        public string Description;
        public DeviceType DeviceType
        {
            get
            {
                // Derived from the attached profile, so an entry without a profile reports
                // UNKNOWN.
                return PlayerProfile == null ? DeviceType.UNKNOWN : PlayerProfile.Profile.InternalType;
            }
        }
    }
}
