/*
 * Describes a layout region whose size, position, sound level and background color are held as
 * typed attributes and written as text attributes through wrapper properties. A null typed value
 * makes its wrapper return null, and XmlSerializer omits null string attributes, so unset values
 * do not appear in the output.
 */
using System.Xml.Serialization;

using ZennoLix.Sign.Translator.Smil.Attribute;

namespace ZennoLix.Sign.Translator.Smil.Element
{
    public class Smil_Region
    {
        [XmlIgnore]
        public Smil_Attr_Position Width { get; set; }
        [XmlIgnore]
        public Smil_Attr_Position Height { get; set; }
        [XmlIgnore]
        public Smil_Attr_Position Left { get; set; }
        [XmlIgnore]
        public Smil_Attr_Position Top { get; set; }
        [XmlIgnore]
        public Smil_Attr_SoundLevel SoundLevel { get; set; }
        [XmlIgnore]
        public Smil_Attr_Color BackgroundColor { get; set; }
        [XmlAttribute("xml:id")]
        public string Id { get; set; }
        [XmlAttribute("width")]
        public string WidthText
        {
            get
            {
                if (Width == null) return null;
                return Width.ToString();
            }
            // The empty setter only makes the property read-write for XmlSerializer; incoming
            // values are dropped.
            set { }
        }
        [XmlAttribute("height")]
        public string HeightText
        {
            get
            {
                if (Height == null) return null;
                return Height.ToString();
            }
            set { }
        }
        [XmlAttribute("left")]
        public string LeftText
        {
            get
            {
                if (Left == null) return null;
                return Left.ToString();
            }
            set { }
        }
        [XmlAttribute("top")]
        public string TopText
        {
            get
            {
                if (Top == null) return null;
                return Top.ToString();
            }
            set { }
        }
        /// <summary>
        /// Value-type attributes such as fit, z-index and mediaAlign are written even at their
        /// defaults, e.g. z-index="0".
        /// </summary>
        [XmlAttribute("fit")]
        public Smil_FitType Fit { get; set; }
        [XmlAttribute("z-index")]
        public int ZIndex { get; set; }
        [XmlAttribute("mediaAlign")]
        public Smil_MediaAlignType MediaAlign { get; set; }
        [XmlAttribute("soundLevel")]
        public string SoundLevelText
        {
            get
            {
                if (SoundLevel == null) return null;
                return SoundLevel.ToString();
            }
            set { }
        }
        [XmlAttribute("backgroundColor")]
        public string BackgroundColorText
        {
            get
            {
                if (BackgroundColor == null) return null;
                return BackgroundColor.ToString();
            }
            set { }
        }

        /// <summary>
        /// Sets only the geometry; sound level and background color stay null and are left out of
        /// the XML.
        /// </summary>
        public Smil_Region(Smil_Attr_Position width, Smil_Attr_Position height, Smil_Attr_Position left, Smil_Attr_Position top)
        {
            Width = width;
            Height = height;
            Left = left;
            Top = top;
        }

        public Smil_Region()
        {
            
        }
    }
}
