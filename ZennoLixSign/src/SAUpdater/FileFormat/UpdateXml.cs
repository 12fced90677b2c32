using System;
using System.Linq;
using System.Xml;
using System.IO;
using System.Text.RegularExpressions;

namespace SAUpdater.FileFormat
{
    /// <summary>
    /// Take charge of parsing update xml and get information
    /// </summary>
    public class UpdateXml
    {
        private XmlDocument m_XDoc;
        private XmlNamespaceManager m_XmlNs;

        private string c_UpdateXmlNameSpace = "http://schemas.britedex.org/ame-update-1-0";

        /// <summary>
        /// Loads a new UpdateXml from Uri
        /// </summary>
        /// <param name="uri">Uri to a UpdateXml file</param>
        /// <returns>New UpdateXml instance</returns>
        public static UpdateXml LoadFrom(Uri uri, Guid id)
        {
            try
            {
                return new UpdateXml(uri.OriginalString, id);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Loads a new UpdateXml from FileInfo
        /// </summary>
        /// <param name="file">FileInfo of a UpdateXml file</param>
        /// <returns>New UpdateXml instance</returns>
        public static UpdateXml LoadFrom(FileInfo file, Guid id)
        {
            if (!file.Exists)
                return null;

            try
            {
                return new UpdateXml(file.FullName,id);
            }
            catch
            {
                return null;
            }
        }

        #region Properities

        /// <summary>
        /// Gets the product ID
        /// </summary>
        public Guid ProductId
        {
            get
            {
                try
                {
                    return new Guid(_get_value("id"));
                }
                catch
                {
                    return Guid.Empty;
                }
            }
        }

        /// <summary>
        /// Gets the product name
        /// </summary>
        public string ProductName
        {
            get { return _get_value("productName"); }
        }
        
        /// <summary>
        /// Gets the name of the company or author of the software.
        /// </summary>
        public string Manufacturer
        {
            get { return _get_value("manufacturer"); }
        }

        /// <summary>
        /// Gets the Absolute uri of the update file (msi).
        /// if the uri(built from URC) is not absolute uri, the absolute uir will be built from the absolute uri of update xml and relative uri(from URC).
        /// </summary>
        public string File
        {
            get
            {
                Uri absoluteFile = null;
                string uriValue = _get_value("file");
                if (!Uri.TryCreate(uriValue, UriKind.Absolute, out absoluteFile))
                {
                    //try to merge the uris
                    Uri.TryCreate(new Uri(m_XDoc.BaseURI), uriValue, out absoluteFile);
                }
                if (absoluteFile != null)
                {
                    return absoluteFile.AbsoluteUri;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the absolute uri of other download server uri. It may be null if the uri is not absolute or errors.
        /// </summary>
        public Uri OtherDownloadServer
        {
            get
            {
                Uri otherDownloadServer = null;
                string otherDownloadServerStr = _get_value("otherDownloadServer");
                Regex r = new Regex(@"^(ht|f)tp(s?)\:\/\/[0-9a-zA-Z]([-.\w]*[0-9a-zA-Z])*(:(0-9)*)*(\/?)([a-zA-Z0-9\-\.\?\,\'\/\\\+&amp;~%\$#_]*)?$", RegexOptions.IgnoreCase);
                if (r.IsMatch(otherDownloadServerStr))
                {
                    otherDownloadServer = new Uri(otherDownloadServerStr);
                }
                return otherDownloadServer;
            }
        }

        /// <summary>
        /// Gets the version of the product.(X.X.X.X)
        /// </summary>
        public Version Version
        {
            get 
            {
                try
                {
                    return new Version(_get_value("version"));
                }
                catch
                {
                    return new Version(0, 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// Gets the text about the new version's features, shown in the download dialog.
        /// </summary>
        public string Feature
        {
            get { return _get_value("feature"); }
        }

        /// <summary>
        /// Gets the minimum version of the application required for successfully install the update.
        /// </summary>
        public Version RequiredVersion
        {
            get
            {
                try
                {
                    return new Version(_get_value("requiredVersion"));
                }
                catch
                {
                    return new Version(0, 0, 0, 0);
                }
            }
        }
        #endregion

        #region Private Methods
        UpdateXml(string path,Guid id)
        {
            m_XDoc = new XmlDocument();

            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.DtdProcessing = DtdProcessing.Ignore;
                using (XmlReader reader = XmlReader.Create(path, settings))
                {
                    m_XDoc.Load(reader);
                }
            }
            catch (Exception e)
            {
                throw new FileLoadException("Load the XML failed. Error: " + e.ToString());
            }

            m_XmlNs = new XmlNamespaceManager(m_XDoc.NameTable);
            //register the prefix of the update namespace
            m_XmlNs.AddNamespace("ad", c_UpdateXmlNameSpace);
            if (id != Guid.Empty)
            {
                int count = 0;
                while (count < m_XDoc.SelectNodes("//ad:product", m_XmlNs).Count)
                {
                    XmlNode node = m_XDoc.SelectNodes("//ad:product", m_XmlNs)[count];
                    if (new Guid(node.Attributes["id"].Value) != id)
                    {
                        node.ParentNode.RemoveChild(node);
                    }
                    else
                    {
                        ++count;
                    }
                }
            }

            if (m_XDoc.SelectNodes("//ad:product", m_XmlNs).Count <= 0)
            {
                throw new XmlException("No match product");
            }
        }

        private string _get_value(string name)
        {
            try
            {
                if (name.Equals("id", StringComparison.OrdinalIgnoreCase))
                {
                    return m_XDoc.SelectSingleNode("//ad:product", m_XmlNs).Attributes[name].Value;
                }
                else if (name.Equals("productName", StringComparison.OrdinalIgnoreCase)
                      || name.Equals("manufacturer", StringComparison.OrdinalIgnoreCase)
                      || name.Equals("otherDownloadServer", StringComparison.OrdinalIgnoreCase))
                {
                    return m_XDoc.SelectSingleNode("//ad:product", m_XmlNs).SelectSingleNode("//ad:" + name, m_XmlNs).InnerText;
                }
                else
                {
                    XmlNodeList moduleNodes = m_XDoc.SelectNodes("//ad:product/ad:update/ad:module", m_XmlNs);
                    foreach (XmlNode n in moduleNodes)
                    {
                        string moduleName = n.Attributes["name"].Value;
                        if (moduleName.Equals("main", StringComparison.OrdinalIgnoreCase))
                        {
                            XmlNode node = n.SelectSingleNode("ad:" + name, m_XmlNs);
                            if (node != null)
                            {
                                return node.InnerText;
                            }
                        }
                    }
                    return string.Empty;
                }
            }
            catch
            {
                return string.Empty;
            }
        }
        #endregion  
    }
}
