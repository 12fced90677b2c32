/*
 * Keeps named RS-232 protocols in one dictionary keyed by display name. The dictionary is filled
 * from a settings XML node, merged with built-in protocols from a defaults file next to the
 * assembly, and written back as XML without the declaration. Callers read protocols as clones
 * through GetProtocol, store changes through SetProtocol, and bind or unbind target GUIDs on a
 * protocol's BindTargets. Protocols named "New" count as unsaved and are left out of GenerateXml.
 * RS232Helper and RS232Command build command identifiers of the form category.type.
 */
namespace ZennoLix.Sign.RS232
{
    using System;
    using System.IO;
    using System.IO.Ports;
    using System.Linq;
    using System.Reflection;
    using System.Xml;
    using System.Xml.Schema;
    using System.Xml.Serialization;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    using ZennoLix.Sign.Utility;

    public class RS232Manager
    {
        /// <summary>
        /// Created on the first GetInstance call; since the constructor is public, separately
        /// constructed instances can also exist.
        /// </summary>
        static RS232Manager c_Instance;
        public static RS232Manager GetInstance() {

            if(c_Instance == null) c_Instance = new RS232Manager();

            return c_Instance;
        }

        #region Public
        public string LastSelectProtocolName { get; set; }
        /// <summary>
        /// A read-only snapshot of the keys taken at the time of the call.
        /// </summary>
        public ReadOnlyCollection<string> SavedProtocolNameSet
        {
            get
            {
                return _savedProtocols.Keys.ToList().AsReadOnly();
            }
        }
        #endregion

        #region Private fields
        private Dictionary<string, RS232Protocol> _savedProtocols = new Dictionary<string, RS232Protocol>();
        #endregion

        #region Constructor
        /// <summary>
        /// Seeds the dictionary with a default RS232Protocol under its display name; GetProtocol's
        /// fallback reads the entry keyed "New".
        /// </summary>
        public RS232Manager() {

            RS232Protocol protocol = new RS232Protocol();
            _savedProtocols.Add(protocol.DisplayName, protocol);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Without a document, or without a settings/rs-232 node, only the built-ins are added.
        /// Otherwise the saved protocols go in first and the built-ins follow in finally, so a
        /// built-in with the same display name replaces the saved one.
        /// </summary>
        public void Load(XmlDocument settingDoc, string productName = null)
        {
            if (settingDoc == null)
            {
                AddBuiltInProtocol(productName);
                return;
            }

            //  load rs232 protocol.
            XmlNode rs232Node = settingDoc.SelectSingleNode("settings/rs-232");
            if (rs232Node == null)
            {
                AddBuiltInProtocol(productName);
                return;
            }
           
            //  Load saved protocol
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(RS232XmlEntity));
                XmlReader reader = XmlReader.Create(new StringReader(rs232Node.OuterXml));
                RS232XmlEntity entity = (RS232XmlEntity)serializer.Deserialize(reader);
                reader.Close();

                foreach (RS232Protocol item in entity.Protocols)
                {
                    //  Translate 'Device New Command' to 'Customized Device Command'
                    if (item.DisplayName.Equals("New", StringComparison.InvariantCultureIgnoreCase))
                        item.DisplayName = item.Name;
                    // Add throws when the display name is already present, including the
                    // constructor's default entry. That ends the loop, and the exception is
                    // swallowed, so later saved protocols are not loaded.
                    _savedProtocols.Add(item.DisplayName, item);
                }
            }
            catch(Exception)
            {

            }
            finally
            {
                // load built in protocol, or update it.
                AddBuiltInProtocol(productName);
            }
        }

        public string GenerateXml()
        {
            string xmlStr = string.Empty;

            //  Create RS232XmlEntity
            RS232XmlEntity entity = new RS232XmlEntity();

            // The global settings are always written with the RS232Protocol defaults, not with
            // values read by Load.
            entity.GlobalSetting.Baudrate = RS232Protocol.DEFAULT_BAUDRATE;
            entity.GlobalSetting.RepeatCount = RS232Protocol.DEFAULT_REPEAT_COUNT;
            entity.GlobalSetting.RepeatInterval = RS232Protocol.DEFAULT_REPEAT_INTERVAL;

            // Leaves out every protocol that IsNewProtocol reports as new, so "New" entries are
            // never persisted.
            entity.Protocols = _savedProtocols.Values.Where(x => !IsNewProtocol(x.DisplayName)).ToArray();

            //  Serialize
            XmlSerializer serializer = new XmlSerializer(typeof(RS232XmlEntity));
            using (StringWriter stringWriter = new StringWriter())
            {
                XmlSerializerNamespaces nsp = new XmlSerializerNamespaces();
                // Mapping an empty prefix to an empty namespace stops the serializer from adding
                // its default xmlns attributes.
                nsp.Add("", "");
                using (XmlWriter writer = XmlWriter.Create(stringWriter))
                {
                    serializer.Serialize(writer, entity, nsp);                    
                    xmlStr = stringWriter.ToString();                    
                }
            }

            // Remove xml header
            int pos = xmlStr.IndexOf("?>") + 2;
            // Cuts everything up to and including the first "?>", which removes the XML
            // declaration XmlWriter emits.
            xmlStr = xmlStr.Substring(pos);

            return xmlStr;
        }

        
        /// <summary>
        /// Check if current protocol is 'New', if it's 'New', it's an 'Device New Command', if it's not, it's a customized device command.
        /// </summary>
        /// <param name="protocolDisplayName"></param>
        /// <returns></returns>
        public bool IsNewProtocol(string protocolDisplayName = null)
        {
            // With no argument, the last selected name decides: none, or "New", counts as new.
            // With an argument, "New" in any case or a name not in the dictionary counts as new.
            if (string.IsNullOrEmpty(protocolDisplayName))
            {
                if (string.IsNullOrEmpty(LastSelectProtocolName) || LastSelectProtocolName.Equals("New", StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }
            else
            {
                if (protocolDisplayName.Equals("New", StringComparison.InvariantCultureIgnoreCase))
                    return true;

                if (!_savedProtocols.ContainsKey(protocolDisplayName))
                    return true;
            }

            return false;
        }

        #region Protocol
        public bool CheckProtocolExist(string protocolDisplayName)
        {
            return _savedProtocols.ContainsKey(protocolDisplayName);
        }
        public RS232Protocol GetProtocol()
        {
            //  Find last select protocol, if there is no protocol selected, return protocol named "New".
            return GetProtocol(LastSelectProtocolName);
        }

        public RS232Protocol GetProtocol(string protocolDisplayName)
        {
            // Unknown or empty names fall back to a clone of the "New" entry; the second check
            // catches a stored key equal to "New" ignoring case. All results are clones, so edits
            // stay local until passed to SetProtocol.
            if (string.IsNullOrEmpty(protocolDisplayName) || !_savedProtocols.ContainsKey(protocolDisplayName))
                return _savedProtocols["New"].Clone() as RS232Protocol;

            if (IsNewProtocol(protocolDisplayName))
                return _savedProtocols["New"].Clone() as RS232Protocol;

            return _savedProtocols[protocolDisplayName].Clone() as RS232Protocol;
        }

        public void SetProtocol(string protocolDisplayName, RS232Protocol protocol)
        {
            if (string.IsNullOrEmpty(protocolDisplayName)) throw new ArgumentNullException("protocolDisplayName");

            // Stores the given instance itself, adding or replacing, and makes this name the last
            // selected one.
            _savedProtocols[protocolDisplayName] = protocol;

            LastSelectProtocolName = protocolDisplayName;
        }

        public void BindTarget(string protocolDisplayName, Guid bindID, RS232BindType bindType)
        {
           // Names not in the dictionary are ignored without error.
           if(_savedProtocols.ContainsKey(protocolDisplayName))
               _savedProtocols[protocolDisplayName].BindTargets.AddTarget(bindID, bindType);
        }

        public void UnbindTarget(Guid bindID)
        {
            // Stops at the first protocol that held the binding; later protocols are not checked.
            foreach(RS232Protocol protocol in _savedProtocols.Values) {
                if(protocol.BindTargets.RemoveTarget(bindID)) break;
            }
        }

        public void RemoveProtocol(string protocolName)
        {
            _savedProtocols.Remove(protocolName);
        }
        #endregion
        #endregion

        #region Private Methods
        /// <summary>
        /// Reads Defaults/RS232.builtIn.specific.xml from the executing assembly's folder; a
        /// missing or unreadable file leaves the dictionary unchanged.
        /// </summary>
        private void AddBuiltInProtocol(string productName)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            doc.XmlResolver = null;
            try
            {
                UriBuilder localUri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
                // CodeBase is a file URI; unescaping turns sequences such as %20 back into path
                // characters.
                string localPath = Uri.UnescapeDataString(localUri.Path);
                string localDir = Path.GetDirectoryName(localPath);
                string specificPath = Path.Combine(localDir, "Defaults", "RS232.builtIn.specific.xml");
                if (!File.Exists(specificPath)) return;

                doc.Load(specificPath);
            }
            catch (Exception) { return; }

            XmlNode rs232Node = doc.SelectSingleNode("rs-232");
            if (rs232Node == null) return;

            try
            {
                //  get setting content(for this moment, setting content will not change during run time.
                //  if it changes some day, we need to move this part with deserialize part.)

                // remove old protocol
                if (_savedProtocols.ContainsKey("display") 
                    && _savedProtocols["display"].Command_Display_On.Equals("899s!001", StringComparison.InvariantCultureIgnoreCase) 
                    && _savedProtocols["display"].Command_Display_Off.Equals("899s!000", StringComparison.InvariantCultureIgnoreCase)
                    )
                {
                    // A saved "display" entry is dropped only when both its on and off commands
                    // match those two fixed strings; any other "display" entry stays unless a
                    // built-in replaces it.
                    _savedProtocols.Remove("display");
                }

                

                XmlSerializer serializer = new XmlSerializer(typeof(RS232XmlEntity));
                XmlReader reader = XmlReader.Create(new StringReader(rs232Node.OuterXml));
                RS232XmlEntity entity = (RS232XmlEntity)serializer.Deserialize(reader);
                reader.Close();

                foreach (RS232Protocol item in entity.Protocols)
                {

                    // Indexer assignment adds or overwrites, so built-ins replace same-named
                    // entries without throwing.
                    _savedProtocols[item.DisplayName] = item;

                }
            }
            catch(Exception)
            {

            }
        }
       
        #endregion
    } 

    #region External Class
    public static class RS232Helper
    {
        public static string GetCmdID(RS232_CommandCategory category, RS232_CommandType type)
        {
            // Joins the two enum names with a dot; for the On type the result ends in ".On".
            return category.ToString() + "." + type.ToString();
        }
    }

    public class RS232Command
    {
        /// <summary>
        /// The category is fixed at construction and determines all three ID properties.
        /// </summary>
        public RS232Command(RS232_CommandCategory category)
        {
            this._category = category;
        }

        private RS232_CommandCategory _category;

        public string Cmd_On { get; set; }
        public string Cmd_Off { get; set; }
        public string Cmd_Value { get; set; }

        public string ID_On { get { return RS232Helper.GetCmdID(_category, RS232_CommandType.On); } }
        public string ID_Off { get { return RS232Helper.GetCmdID(_category, RS232_CommandType.Off); } }
        public string ID_Value { get { return RS232Helper.GetCmdID(_category, RS232_CommandType.Value); } }
    }


    #endregion
}
