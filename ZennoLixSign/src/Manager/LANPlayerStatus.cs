/*
 * Keeps a static registry that maps device uuids and model names to a device type, along with
 * per-type minimum firmware versions for export and configuration, and a per-device status record.
 * The status record holds identity, network, online and job state. AddPlayerProfile fills the
 * registry. Each record's Type property looks its own uuid and model up in the registry on every
 * read, so profiles added later still change the answer, and Api and Family are derived from Type.
 * Code in the same assembly updates records through the internal setters and the mutable log and
 * job-property accessors, while Clone hands out a copy of the scalar fields.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using ZennoLix.Collections;


using ZennoLix.Device;
using ZennoLix.Panda;

namespace ZennoLix.Sign.Manager
{
    /// <summary>
    /// One status record per device, fixed to the uuid passed to the constructor; every other field
    /// keeps its default until an internal setter changes it.
    /// </summary>
    public class LANPlayerStatus : ICloneable
    {
        #region Player Profile

        /// <summary>
        /// Identifies a family of devices by the leading bytes of a Guid, counted in
        /// Guid.ToByteArray order. In that order the first three groups are little-endian, so for
        /// 00112233-... a 2-byte prefix keeps bytes 33 and 22, the last four hex digits of the
        /// first group.
        /// </summary>
        internal class PrefixUuid
        {
            private Guid m_Uuid;
            private int m_PrefixByteCount;
            public PrefixUuid(Guid uuid, int prefixByteCount)
            {
                var bytes = uuid.ToByteArray();
                // Bytes from index prefixByteCount onward are zeroed, so uuids sharing the prefix
                // give equal keys in the profile map; a count of 0 or less zeroes all 16 bytes,
                // and 16 or more keeps them all.
                for (int i = 0; i < bytes.Length; ++i)
                {
                    if (i > prefixByteCount - 1)
                    {
                        bytes[i] = 0;
                    }
                }
                m_Uuid = new Guid(bytes);
                // Stored as given; _guid_byte_compare clamps it when comparing.
                m_PrefixByteCount = prefixByteCount;
            }
            /// <summary>
            /// True when the first m_PrefixByteCount bytes of uuid match the stored prefix; the
            /// zeroed tail is never compared, so any suffix is accepted.
            /// </summary>
            public bool IsPartOf(Guid uuid)
            {
                return _guid_byte_compare(m_Uuid, uuid, m_PrefixByteCount);
            }
            private static bool _guid_byte_compare(Guid a, Guid b, int bytecount)
            {
                // Clamping to 0..16 keeps the loop inside the 16-byte arrays that ToByteArray
                // returns.
                if (bytecount < 0)
                {
                    bytecount = 0;
                }
                if (bytecount > 16)
                {
                    bytecount = 16;
                }
                var a_bytes = a.ToByteArray();
                var b_bytes = b.ToByteArray();
                // Starting at false means a count of zero returns false, so a zero-byte prefix
                // matches no uuid at all.
                bool result = false;
                for (int i = 0; i < bytecount; ++i)
                {
                    // Stops at the first differing byte; result is true only if every compared
                    // byte matched.
                    if (a_bytes[i].Equals(b_bytes[i]))
                    {
                        result = true;
                    }
                    else
                    {
                        result = false;
                        break;
                    }
                }
                return result;
            }

            /// <summary>
            /// Two keys are equal only if both the zeroed Guid and the count agree, so one uuid
            /// registered with counts 3 and 4 makes two separate map entries.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                var x = obj as PrefixUuid;
                if (x == null)
                {
                    return false;
                }
                return x.m_Uuid == this.m_Uuid && x.m_PrefixByteCount == this.m_PrefixByteCount;
            }

            public override int GetHashCode()
            {
                // XOR of the two hashes, consistent with Equals because it uses the same two
                // fields.
                return m_Uuid.GetHashCode() ^ m_PrefixByteCount.GetHashCode();
            }
        }
        #endregion

        #region public interface
        /// <summary>
        /// Registers models under the uuid prefix and sets the minimum versions for type. A model
        /// already listed under the same prefix keeps its first type, so repeating a model with
        /// another type changes nothing. Both minimum versions are replaced by the latest call for
        /// that type. A model named "default" acts as the fallback in _uuid_model_to_type.
        /// </summary>
        internal static void AddPlayerProfile(DeviceType type, Guid uuid, int prefixByteCount, List<string> models, DeviceVersion minExport, DeviceVersion minConfigure)
        {

            //add profile
            PrefixUuid prefixUuid = new PrefixUuid(uuid, prefixByteCount);
            // The inner model table is created on the first registration of a prefix and reused
            // afterwards.
            if (!c_PlayerProfileMap.ContainsKey(prefixUuid))
            {
                c_PlayerProfileMap.Add(prefixUuid, new Dictionary<string, DeviceType>());
            }
            var profile = c_PlayerProfileMap[prefixUuid];
            foreach (var model in models)
            {
                if (!profile.ContainsKey(model))
                {
                    profile.Add(model, type);
                }
            }

            //minimum firmware version
            if (c_MinimumVersionExport.ContainsKey(type))
            {
                c_MinimumVersionExport.Remove(type);
            }
            // Removing any earlier entry first lets Add replace it without the duplicate-key
            // exception Add would otherwise throw.
            c_MinimumVersionExport.Add(type, minExport);

            if (c_MinimumVersionConfigure.ContainsKey(type))
            {
                c_MinimumVersionConfigure.Remove(type);
            }
            c_MinimumVersionConfigure.Add(type, minConfigure);
        }

        /// <summary>
        /// Finds the first prefix that matches uuid and has either the exact model or a "default"
        /// entry, preferring the exact model within that prefix.
        /// </summary>
        private static DeviceType _uuid_model_to_type(Guid uuid, string model)
        {
            foreach (var item in c_PlayerProfileMap)
            {
                // Prefixes are tried in the map's enumeration order. A matching prefix that lists
                // neither the model nor "default" is skipped rather than ending the search.
                if (item.Key.IsPartOf(uuid))
                {
                    if (item.Value.ContainsKey(model))
                    {
                        return item.Value[model];
                    }
                    else if (item.Value.ContainsKey(@"default"))
                    {
                        return item.Value[@"default"];
                    }
                }
            }
            // No matching prefix, or none with a usable entry, gives Unknown; this is also the
            // result before any profile is registered.
            return DeviceType.Unknown;
        }

        /// <summary>
        /// Types that were never registered get DeviceVersion.Empty instead of a missing-key
        /// exception.
        /// </summary>
        internal static DeviceVersion ExportRequiredVersion(DeviceType type)
        {
            if (!c_MinimumVersionExport.ContainsKey(type))
            {
                return DeviceVersion.Empty;
            }
            return c_MinimumVersionExport[type];
        }

        internal static DeviceVersion ConfigureRequiredVersion(DeviceType type)
        {
            if (!c_MinimumVersionConfigure.ContainsKey(type))
            {
                return DeviceVersion.Empty;
            }
            return c_MinimumVersionConfigure[type];
        }

        #endregion
        #region player profile map
        /// <summary>
        /// Outer key is the uuid prefix; inner table maps model name to device type.
        /// </summary>
        internal static Dictionary<PrefixUuid, Dictionary<string, DeviceType>> c_PlayerProfileMap =
           new Dictionary<PrefixUuid, Dictionary<string, DeviceType>>();

        /// <summary>
        /// One entry per device type, holding the version from the last AddPlayerProfile call for
        /// that type.
        /// </summary>
        internal static Dictionary<DeviceType, DeviceVersion> c_MinimumVersionExport = new Dictionary<DeviceType, DeviceVersion>();
        internal static Dictionary<DeviceType, DeviceVersion> c_MinimumVersionConfigure = new Dictionary<DeviceType, DeviceVersion>();
        #endregion


        private Guid _uuid = Guid.Empty;
        private string _name = string.Empty;
        private string _model = string.Empty;
        private string _modelDescription = string.Empty;
        private string _firmwareVersion = string.Empty;
        private string _password = string.Empty;
        private string _serialNumber = string.Empty;
        private string _PCB = string.Empty;
        private string _PCBRevision = string.Empty;
        private DeviceType _deviceModelType = DeviceType.Unknown;

        private string _host = string.Empty;
        /// <summary>
        /// Default port used until a caller assigns another.
        /// </summary>
        private int _port = 80;

        /// <summary>
        /// A new record counts as Missing until its state is set.
        /// </summary>
        private OnlineState _onlineStatus = OnlineState.Missing;

        /// <summary>
        /// MinValue marks a time that has not yet been recorded.
        /// </summary>
        private DateTime _lastOnlineTime = DateTime.MinValue;
        private DateTime _lastMoniterTime = DateTime.MinValue;
        private DateTime _lastGetSettingsTime = DateTime.MinValue;

        private JobState _jobState = JobState.None;
        private string _jobStateMessage = string.Empty;
        private int _jobProgress = 0;

        

        private List<string> _factoryDefaults = new List<string>();

        private SmartDictionary<string, string> m_JobProperty = new SmartDictionary<string, string>();
        public Guid Uuid
        {
            get { return _uuid; }
        }

        public DeviceType Type
        {
            get
            {
                // Computed on each read from the static registry, not cached, so it reflects
                // profiles registered after this record was created.
                return _uuid_model_to_type(_uuid, _model);
            }
        }

        public DeviceApi Api
        {
            get
            {
                return DeviceTypeUtility.ApiOfType(this.Type);
            }
        }

        public DeviceHardwareFamily Family
        {
            get
            {
                return DeviceTypeUtility.FamilyOfType(this.Type);
            }
        }

        public string Mac
        {
            get
            {
                // Returns the text after the last hyphen of the Guid's default lowercase form, its
                // final 12 hex digits; for Guid.Empty that is twelve zeros.
                var uuidText = _uuid.ToString();
                return uuidText.Substring(uuidText.LastIndexOf("-") + 1);
            }
        }

        public string Name
        {
            get { return _name; }
            internal set
            {
                _name = value;
            }
        }

        public string Model
        {
            get { return _model; }
            internal set
            {
                _model = value;
            }
        }

        public string ModelDescription
        {
            get
            {
                return _modelDescription;
            }
            internal set
            {
                _modelDescription = value;
            }
        }

        public string FirmwareVersion
        {
            get { return _firmwareVersion; }
            internal set
            {
                _firmwareVersion = value;
            }
        }

        public string Host
        {
            get { return _host; }
            internal set
            {
                _host = value;
            }
        }

        public int Port
        {
            get { return _port; }
            internal set
            {
                _port = value;
            }
        }

        public string Password
        {
            get { return _password; }
            internal set
            {
                _password = value;
            }
        }

        public OnlineState OnlineState
        {
            get { return _onlineStatus; }
            set
            {
                _onlineStatus = value;
            }
        }

        public DateTime LastMoniterTime
        {
            get { return _lastMoniterTime; }
            internal set
            {
                _lastMoniterTime = value;
            }
        }

        public DateTime LastOnlineTime
        {
            get { return _lastOnlineTime; }
            internal set
            {
                _lastOnlineTime = value;
            }
        }

        public DateTime LastGetSettingsTime
        {
            get { return _lastGetSettingsTime; }
            internal set
            {
                _lastGetSettingsTime = value;
            }
        }



        public JobState JobState
        {
            get { return _jobState; }
            internal set
            {
                _jobState = value;
            }
        }

        public string JobStateMessage
        {
            get
            {
                return _jobStateMessage;
            }
            internal set
            {
                _jobStateMessage = value;
            }
        }

        public int JobProgress
        {
            get { return _jobProgress; }
            internal set
            {
                _jobProgress = value;
            }
        }

        public string PCB
        {
            get { return _PCB; }
            internal set
            {
                _PCB = value;
            }
        }

        public string PCBRevision
        {
            get { return _PCBRevision; }
            internal set
            {
                _PCBRevision = value;
            }
        }

        public string SerialNumber
        {
            get { return _serialNumber; }
            internal set
            {
                _serialNumber = value;
            }
        }

        /// <summary>
        /// Returns the live dictionary, so changes made through it appear in this record; Clone
        /// does not carry it over.
        /// </summary>
        internal SmartDictionary<string, string> MutableJobProperty
        {
            get { return m_JobProperty; }
        }



        private StringBuilder m_Log = new StringBuilder();

        public string Log
        {
            // Builds a new string on each read; text appended later through MutableLog does not
            // show in a string already returned.
            get
            {
                return m_Log.ToString();
            }
        }

        internal System.Text.StringBuilder MutableLog
        {
            get { return m_Log; }
        }


        public string[] FactoryDefaults
        {
            // Returns a copy, so changing the array does not alter the record.
            get { return _factoryDefaults.ToArray(); }
            internal set
            {
                // The setter copies the given items; null leaves the list empty.
                _factoryDefaults.Clear();
                if (value != null)
                {
                    foreach (var vv in value)
                    {
                        _factoryDefaults.Add(vv);
                    }
                }
            }
        }

        public LANPlayerStatus(System.Guid uuid)
        {
            _uuid = uuid;
        }

        /// <summary>
        /// Copies each scalar field into a new record for the same uuid. The log, job properties
        /// and factory defaults are not copied, so the clone starts with its own empty ones. The
        /// copied fields are strings, enums, numbers and dates, so later assignments on this record
        /// do not reach the clone.
        /// </summary>
        public object Clone()
        {
            LANPlayerStatus clone = new LANPlayerStatus(this.Uuid);
            clone._uuid = _uuid;
            clone._name = _name;
            clone._model = _model;
            clone._modelDescription = _modelDescription;
            clone._firmwareVersion = _firmwareVersion;
            clone._password = _password;
            clone._serialNumber = _serialNumber;
            clone._PCB = _PCB;
            clone._PCBRevision = _PCBRevision;
            clone._deviceModelType = _deviceModelType;

            clone._host = _host;
            clone._port = _port;

            clone._onlineStatus = _onlineStatus;

            clone._lastOnlineTime = _lastOnlineTime;
            clone._lastMoniterTime = _lastMoniterTime;
            clone._lastGetSettingsTime = _lastGetSettingsTime;


            clone._jobState = _jobState;
            clone._jobProgress = _jobProgress;
            clone._jobStateMessage = _jobStateMessage;

            return clone;
        }
    }
}
