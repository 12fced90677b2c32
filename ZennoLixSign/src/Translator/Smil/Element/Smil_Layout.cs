/*
 * Holds the layout part of the SMIL head for XmlSerializer: one root-layout element and one region
 * element for each region passed to Add, in that order.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Element
{
    /// <summary>
    /// The head layout: one root-layout and the regions, written in the order added.
    /// </summary>
    public class Smil_Layout
    {
        private List<Smil_Region> m_regions = new List<Smil_Region>();

        [XmlElement("root-layout", typeof(Smil_RootLayout))]
        public Smil_RootLayout RootLayout { get; set; }

        [XmlElement("region", typeof(Smil_Region))]
        public Smil_Region[] Regions
        {
            // Returns a copy of the list. The empty setter lets XmlSerializer write the property,
            // and XML read back adds no regions.
            get { return m_regions.ToArray(); }
            set { }
        }

        public void Add(Smil_Region region)
        {
            m_regions.Add(region);
        }
    }

    public class Smil_RootLayout
    {
        [XmlAttribute("xml:id")]
        public string Id { get; set; }
        /// <summary>
        /// Width and height are value types, so both are always written, as "0" when unset.
        /// </summary>
        [XmlAttribute("width")]
        public int Width { get; set; }
        [XmlAttribute("height")]
        public int Height { get; set; }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor.
        /// </summary>
        public Smil_RootLayout()
        { }

        public Smil_RootLayout(string id, int width, int height)
        {
            Id = id;
            Width = width;
            Height = height;
        }
    }
}
