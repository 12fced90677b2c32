using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace ZennoLix.Sign.Config
{
    /// <summary>
    /// Key/value settings in two groups: fixed values computed at start and never saved, and user
    /// (variable) values with defaults, loaded from and saved to one XML file per product.
    /// </summary>
    public abstract class SettingsBase
    {
        private readonly Dictionary<string, string> _fix = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _var = new Dictionary<string, string>();
        private readonly object _lock = new object();
        private string _file;
        private string _product;

        /// <summary>Arguments alternate key, value.</summary>
        protected void InitFixSettings(params string[] keyValues)
        {
            for (int i = 0; i + 1 < keyValues.Length; i += 2)
                _fix[keyValues[i]] = keyValues[i + 1];
        }

        /// <summary>Arguments alternate key, default value.</summary>
        protected void InitVarSettings(params string[] keyValues)
        {
            for (int i = 0; i + 1 < keyValues.Length; i += 2)
                _var[keyValues[i]] = keyValues[i + 1];
        }

        protected void SetVarSettingsFile(string path) { _file = path; }

        /// <summary>A fixed value wins over a variable one; an unknown key gives null.</summary>
        protected string GetValue(string key)
        {
            lock (_lock)
            {
                string v;
                if (_fix.TryGetValue(key, out v) || _var.TryGetValue(key, out v))
                    return v;
                return null;
            }
        }

        protected void SetValue(string key, string value)
        {
            lock (_lock) { _var[key] = value; }
        }

        /// <summary>
        /// Replaces the defaults with the values stored for this product; a missing or unreadable
        /// file keeps the defaults.
        /// </summary>
        protected void Load(string productName)
        {
            _product = productName;
            _load_rs232(productName);
            if (_file == null || !File.Exists(_file))
                return;
            try
            {
                var root = XDocument.Load(_file).Root;
                if ((string)root.Attribute("product") != productName)
                    return;
                lock (_lock)
                {
                    foreach (var e in root.Elements("setting"))
                    {
                        var key = (string)e.Attribute("key");
                        if (key != null && !_fix.ContainsKey(key))
                            _var[key] = (string)e.Attribute("value");
                    }
                }
            }
            catch (System.Xml.XmlException) { }
        }

        /// <summary>Writes the variable values; fixed values are not saved.</summary>
        public void Save()
        {
            if (_file == null)
                return;
            var root = new XElement("settings", new XAttribute("product", _product ?? string.Empty));
            lock (_lock)
            {
                foreach (var kv in _var)
                    root.Add(new XElement("setting", new XAttribute("key", kv.Key), new XAttribute("value", kv.Value ?? string.Empty)));
            }
            root.Add(XElement.Parse(ZennoLix.Sign.RS232.RS232Manager.GetInstance().GenerateXml()));
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            new XDocument(root).Save(_file);
        }

        /// <summary>The RS-232 protocols are kept in the same file, under settings/rs-232.</summary>
        private void _load_rs232(string productName)
        {
            System.Xml.XmlDocument doc = null;
            try
            {
                if (_file != null && File.Exists(_file))
                {
                    doc = new System.Xml.XmlDocument();
                    doc.Load(_file);
                }
            }
            catch (System.Xml.XmlException) { doc = null; }
            ZennoLix.Sign.RS232.RS232Manager.GetInstance().Load(doc, productName);
        }
    }
}
