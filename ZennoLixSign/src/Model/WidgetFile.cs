/*
 * Opens a widget package (a zip archive) from disk, extracts it into a per-file folder under the
 * application's temp path, and reads its config.xml for the name, short name, icon and a list of
 * PreferenceInfo objects. GetWidgetFile is the only way to get an instance from outside. It caches
 * each valid widget by its Uri in a static pool, so later calls return the same object without
 * extracting or parsing again. Loading runs in the constructor in three steps: the path check,
 * then extraction, then config parsing. Any failure leaves the instance invalid and out of the
 * pool.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Manager;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;


namespace ZennoLix.Sign.Model
{
    public class WidgetFile
    {
        public static WidgetFile GetWidgetFile(Uri wgtfilepath)
        {
            // Invalid files are not cached, so each call for a bad path tries loading again and
            // returns null; a valid entry stays in the pool and is returned even if the file
            // changes later.
            if (!s_pool.ContainsKey(wgtfilepath))
            {
                WidgetFile wgtfile = new WidgetFile(wgtfilepath);
                if (!wgtfile.IsValid)
                {
                    return null;
                }
                s_pool[wgtfilepath] = wgtfile;
            }
            return s_pool[wgtfilepath];
        }

        private static readonly string DIR_WIDGET = "widget";
        private static readonly string CONFIG_FILE = "config.xml";
        private static readonly string DIR_LANGUAGE = "wgtLang";

        /// <summary>
        /// These are bound to the wgt and ia prefixes for the XPath queries in _loadconfig.
        /// </summary>
        private static readonly string W3C_WIDGET_XML_NAMESPACE = "http://www.w3.org/ns/widgets";
        private static readonly string SIGN_WIDGET_XML_NAMESPACE = "http://schemas.iawidget.org/widgetconfig-1.0";

        private static Dictionary<Uri, WidgetFile> s_pool = new Dictionary<Uri, WidgetFile>();

        private bool _valid = false;



        private string _name = string.Empty;
        private string _shortname = string.Empty;
        private Uri _icon = null;
        private Uri _wgtfilepath = null;
        private string _unzippath = string.Empty;
        private List<PreferenceInfo> _preferences = new List<PreferenceInfo>();

        private WidgetFile()
        {
        }

        private WidgetFile(Uri wgtfilepath)
        {
            // IsValid is the only result of loading; the caller has to check it before using the
            // other properties.
            this.IsValid = _load(wgtfilepath);
        }

        public string ContentDir
        {
            get { return _unzippath; }
        }

        private bool _load(Uri wgtfilepath)
        {

            if (null == wgtfilepath)
            {
                return false;
            }

            if (!File.Exists(wgtfilepath.LocalPath))
            {
                return false;
            }
            // Set before extraction, because _unzip_widget_file reads the path from this property.
            WidgetFilePath  = wgtfilepath;

            // Short-circuit order: the config is read only if extraction succeeded.
            return _unzip_widget_file() && _loadconfig();
        }

        public bool IsValid
        {
            get { return _valid; }
            private set { _valid = value; }
        }

        public string Name
        {
            get { return _name; }
            private set { _name = value; }
        }

        public string ShortName
        {
            get { return _shortname; }
            private set { _shortname = value; }
        }

        public Uri IconPath
        {
            get { return _icon; }
            private set { _icon = value; }
        }

        public Uri WidgetFilePath
        {
            get { return _wgtfilepath; }
            private set { _wgtfilepath = value; }
        }

        public IEnumerable<PreferenceInfo> Preferences
        {
            get
            {
                // Callers get a read-only view of the list, but the PreferenceInfo objects
                // themselves are shared and can still be changed.
                return _preferences.AsReadOnly();
            }
        }



        private bool _unzip_widget_file()
        {
            var tmpwgtdir = Path.Combine(ZennoLix.Sign.Manager.Settings.GetInstance().TmpPath, DIR_WIDGET);
            if (!System.IO.Directory.Exists(tmpwgtdir))
            {
                System.IO.Directory.CreateDirectory(tmpwgtdir);
            }

            var wgtLastModified = File.GetLastWriteTimeUtc(WidgetFilePath.LocalPath);
            // The hash suffix keeps packages with the same file name in different folders apart,
            // e.g. clock.wgt becomes clock_ plus 16 hex digits.
            var filename = Path.GetFileNameWithoutExtension(WidgetFilePath.LocalPath) + "_" + _path_hash(WidgetFilePath.LocalPath);

            
            _unzippath = Path.Combine(tmpwgtdir, filename);
            if (Directory.Exists(_unzippath))
            {
                // Skip unzipping if the unzip directory's LastWriteTimeUtc is newer than the widget file's.
                if (wgtLastModified <= Directory.GetLastWriteTimeUtc(_unzippath))
                {
                    return true;
                }
            }

            bool bExtractZipSuccessed = true;
            // The failure callbacks record that some directory or file could not be extracted;
            // this flag decides the result below.
            FastZipEvents fastzipevents = new FastZipEvents();
            fastzipevents.DirectoryFailure = (o, e) =>
            {
                bExtractZipSuccessed = false;
            };

            fastzipevents.FileFailure = (o, e) =>
            {
                bExtractZipSuccessed = false;
            };

            FastZip fastzip = new FastZip(fastzipevents);
            fastzip.RestoreDateTimeOnExtract = true;

            try
            {
                fastzip.ExtractZip(WidgetFilePath.LocalPath, _unzippath, "");
            }
            // There is small chance that extractzip may failed
            // in this case it is simpler just to return false. 
            catch (ZipException)
            {
                return false;
            }

            // Success needs both the folder to exist and no failure callback to have fired.
            if (System.IO.Directory.Exists(_unzippath))
            {
                return bExtractZipSuccessed;
            }
            return false;
        }

        private static string _path_hash(string path)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                // Hashing the full path makes relative and absolute forms of the same path give
                // the same name.
                var bytes = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(Path.GetFullPath(path)));
                // Keeps the first 8 of the 16 MD5 bytes, which gives 16 uppercase hex characters
                // once the dashes from BitConverter are removed; the hash only names a folder.
                return BitConverter.ToString(bytes, 0, 8).Replace("-", string.Empty);
            }
        }

        private bool _loadconfig()
        {
            string configpath = System.IO.Path.Combine(this._unzippath, CONFIG_FILE);
            if(!System.IO.File.Exists(configpath ))
            {
                // A package without config.xml counts as valid, with an empty name, no icon and no
                // preferences.
                return true;
            }
            try
            {
                XmlDocument xmldoc = new XmlDocument();

                xmldoc.Load(configpath);

                XmlNamespaceManager nsManager = new XmlNamespaceManager(xmldoc.NameTable);
                nsManager.AddNamespace("wgt", W3C_WIDGET_XML_NAMESPACE);
                nsManager.AddNamespace("ia", SIGN_WIDGET_XML_NAMESPACE);

                // The root must be a widget element in the W3C widgets namespace, whatever prefix
                // the file itself uses.
                XmlNode widgetrootnode = xmldoc.SelectSingleNode("wgt:widget", nsManager);
                if (widgetrootnode == null)
                {
                    return false;
                }

                XmlNode node = null;
                XmlAttribute attr = null;

                //We can have a wgtLang/en-US.xml file which contains the "seed" to translate the app later.
                Dictionary<string, string> seed = new Dictionary<string, string>();
                var languagebaseuri = new Uri(System.IO.Path.Combine(_unzippath, DIR_LANGUAGE));
                var defaultculture = "en-US";
                var defaultlangfilename = string.Format("{0}.xml", defaultculture);
                var defaultlanguageuri = new Uri(System.IO.Path.Combine(languagebaseuri.LocalPath, defaultlangfilename));
                if (System.IO.File.Exists(defaultlanguageuri.LocalPath))
                {
                    xmldoc.Load(defaultlanguageuri.LocalPath);
                    var translationnode = xmldoc.SelectSingleNode("translation");
                    // If en-US.xml exists, it must have a translation root or the whole config
                    // load fails; a duplicate resourceKey makes Add throw, which the catch below
                    // also turns into false.
                    if (translationnode == null)
                    {
                        return false;
                    }
                    var translations = translationnode.SelectNodes("String");
                    foreach (XmlNode resstring in translations)
                    {
                        seed.Add(resstring.Attributes["resourceKey"].Value, resstring.InnerText);
                    }
                }
                
                node = widgetrootnode.SelectSingleNode("wgt:name", nsManager);
                if (node != null)
                {
                    Name = node.InnerText;
                    attr = node.Attributes["short"];
                    if (attr != null)
                    {
                        ShortName = attr.Value;
                    }
                }

                node = widgetrootnode.SelectSingleNode("wgt:icon", nsManager);
                if (node != null)
                {
                    attr = node.Attributes["src"];
                    if (attr != null)
                    {
                        // The trailing slash makes the folder the base, so a src like img/icon.png
                        // resolves inside it; without the slash, the folder's last segment would
                        // be replaced.
                        Uri baseuri = new Uri(this._unzippath + "/");
                        IconPath = new Uri(baseuri, attr.Value);
                    }
                }

                var preferencenodes = widgetrootnode.SelectNodes("wgt:preference", nsManager);
                // Cleared first, so a repeated load does not append duplicates.
                _preferences.Clear();
                foreach (XmlNode preferencenode in preferencenodes)
                {
                    PreferenceInfo pi = new PreferenceInfo();
                    attr = null;
                    attr = preferencenode.Attributes["name"];
                    if (attr == null)
                    {
                        // One preference without a name fails the whole config and leaves the
                        // preferences read so far in the list.
                        return false;
                    }
                    pi.Name = attr.Value;

                    attr = preferencenode.Attributes["value"];
                    if (attr != null)
                    {
                        // Value is set before ReadOnly, because PreferenceInfo ignores writes to
                        // Value once it is read-only.
                        pi.Value = attr.Value;
                    }

                    // Attributes are looked up by their qualified name as written, so these only
                    // match when the file uses the ia prefix; the namespace manager applies to
                    // XPath only.
                    attr = preferencenode.Attributes["ia:mandatory"];
                    if (attr != null)
                    {
                        // Convert.ToBoolean accepts only "true" or "false", ignoring case;
                        // anything else throws, and the catch returns false.
                        pi.Mandatory = Convert.ToBoolean(attr.Value);
                    }

                    attr = preferencenode.Attributes["ia:tooltip"];
                    if (attr != null)
                    {
                        pi.Tooltip = attr.Value;
                    }

                    attr = preferencenode.Attributes["ia:previewbg"];
                    if (attr != null)
                    {
                        pi.IsPreviewBgColor = Convert.ToBoolean(attr.Value);
                    }

                    attr = preferencenode.Attributes["readonly"];
                    if (attr != null)
                    {
                        pi.ReadOnly = Convert.ToBoolean(attr.Value);
                    }


                    attr = preferencenode.Attributes["ia:types"];
                    pi.PreferenceType = PreferenceType.Text;
                    if (attr != null)
                    {
                        PreferenceType pt = PreferenceType.Text;
                        // The parse ignores case, and an unknown type name keeps Text.
                        if (Enum.TryParse<PreferenceType>(attr.Value, true, out pt))
                        {
                            pi.PreferenceType = pt;
                        }
                    }

                    attr = preferencenode.Attributes["ia:default"];
                    if (attr != null)
                    {
                        pi.Default = attr.Value;
                    }

                    node = preferencenode.SelectSingleNode("ia:note", nsManager);
                    if (node != null)
                    {
                        pi.Note = node.InnerText;
                    }

                    pi.Options.Clear();

                    var nodes = preferencenode.SelectNodes("ia:options", nsManager);
                    foreach (XmlNode _node in nodes)
                    {
                        // An empty options element takes its key from the value attribute and its
                        // display text from resourceKey, falling back to the value; an element
                        // without a value attribute is ignored. E.g. value="1" with
                        // resourceKey="Red" adds "1" → "Red".
                        if (_node.InnerText.Equals(string.Empty) == true)
                        {
                            string value = string.Empty;
                            if ((attr = _node.Attributes["value"]) != null)
                            {
                                value = attr.Value;
                                string resKey = string.Empty;
                                if ((attr = _node.Attributes["resourceKey"]) != null)
                                {
                                    resKey = attr.Value;
                                }

                                string strDisplayValue = string.IsNullOrEmpty(resKey) ? value : resKey;
                                pi.Options.Add(value , strDisplayValue);
                            }
                        }
                        else
                        {
                            // The text content serves as both key and display text; a repeated
                            // option makes Add throw, and the config load fails.
                            pi.Options.Add(_node.InnerText, _node.InnerText);
                        }
                        
                    }
                    _preferences.Add(pi);
                }
            }
            catch (Exception)
            {
                // Any XML, parse or conversion error marks the widget invalid.
                return false;
            }
            return true;

        }

    }

}
