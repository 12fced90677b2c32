/*
 * Holds font, size and color settings shaped for XmlSerializer. Color itself is ignored, and it
 * travels through HtmlColor, which converts it to and from an HTML color string.
 */
using System.Xml;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Model
{
    public class TextStyle
    {
        private string _font = string.Empty;
        [XmlElement("font", typeof(string), IsNullable = false)]
        public string Font
        {
            get { return _font; }
            set { _font = value; }
        }

        private double _fontsize;
        [XmlElement("fontsize", typeof(double), IsNullable = false)]
        public double Fontsize 
        {
            get { return _fontsize; }
            set { _fontsize = value; }
        }

        private System.Drawing.Color _color = System.Drawing.Color.Empty;
        [XmlIgnore]
        public System.Drawing.Color Color 
        {
            get { return _color; }
            set { _color = value; }
        }

        /// <summary>
        /// ToHtml gives a name such as 'Red' for named colors and '#RRGGBB' otherwise, dropping
        /// alpha. An empty color becomes an empty string, which FromHtml reads back as Color.Empty.
        /// </summary>
        [XmlElement("color", typeof(string), IsNullable = false)]
        public string HtmlColor 
        {
            get { return System.Drawing.ColorTranslator.ToHtml(Color); }
            set { Color = System.Drawing.ColorTranslator.FromHtml(value); }
        }
    }
}
