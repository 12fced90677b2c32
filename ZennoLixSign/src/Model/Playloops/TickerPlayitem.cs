/*
 * Holds the settings of a text file played as a ticker and keeps them serialisable with
 * XmlSerializer. Each setter stores a value and raises a change notice only when the value
 * actually differs. The two Color properties are kept out of the XML and written instead as
 * #AARRGGBB strings through BackgroundArgb and ForegroundArgb, which convert in both directions.
 */
namespace ZennoLix.Sign.Model.Playloops
{
    using System;
    using System.Drawing;
    using System.Globalization;
    using System.Xml.Serialization;

    /// <summary>
    /// A text file shown as a ticker (through the textTicker widget when translated): effect,
    /// direction, font size, writing direction and the two colours.
    /// </summary>
    public class TickerPlayitem : FilePlayitem
    {
        #region - Constants -
        private const int c_DefaultDuration = 30;
        /// <summary>
        /// Any negative duration is stored as this single marker value, so every negative input
        /// ends up the same.
        /// </summary>
        private const int c_NullDuration = -1;
        private static readonly string[] c_SupportFileExtension = new string[] { "txt" };
        #endregion

        #region - Members -
        /// <summary>
        /// Defaults set here stay in place when the XML has no element for the field, because
        /// XmlSerializer only calls the setters of elements it finds.
        /// </summary>
        private int m_Duration = c_DefaultDuration;
        private SignTextEffect m_Effect;
        private ScrollDirection m_Direction;
        private TextFontSize m_FontSize = TextFontSize.Normal;
        private TextWritingDirection m_WritingDirection;
        private Color m_Background = Color.Black;
        private Color m_Foreground = Color.White;
        #endregion

        public static string[] SupportFileExtension
        {
            get { return c_SupportFileExtension; }
        }

        [XmlElement("duration", typeof(System.Int32))]
        public int Duration
        {
            get { return m_Duration; }
            // Trace: setting -5 stores -1 and raises Duration. Setting -7 afterwards still passes
            // the inequality check (-7 != -1), so it stores -1 again and raises the notice a
            // second time.
            set { if (m_Duration != value) { m_Duration = (value < 0) ? c_NullDuration : value; OnPropertyChanged("Duration"); } }
        }

        [XmlElement("effect", typeof(SignTextEffect))]
        public SignTextEffect Effect
        {
            get { return m_Effect; }
            set { if (m_Effect != value) { m_Effect = value; OnPropertyChanged("Effect"); } }
        }

        [XmlElement("direction", typeof(ScrollDirection))]
        public ScrollDirection Direction
        {
            get { return m_Direction; }
            set { if (m_Direction != value) { m_Direction = value; OnPropertyChanged("Direction"); } }
        }

        [XmlElement("fontSize", typeof(TextFontSize))]
        public TextFontSize FontSize
        {
            get { return m_FontSize; }
            set { if (m_FontSize != value) { m_FontSize = value; OnPropertyChanged("FontSize"); } }
        }

        [XmlElement("writingDirection", typeof(TextWritingDirection))]
        public TextWritingDirection WritingDirection
        {
            get { return m_WritingDirection; }
            set { if (m_WritingDirection != value) { m_WritingDirection = value; OnPropertyChanged("WritingDirection"); } }
        }

        /// <summary>
        /// The Color itself is left out of the XML; its value is written through BackgroundArgb
        /// instead.
        /// </summary>
        [XmlIgnore]
        public Color Background
        {
            get { return m_Background; }
            set { if (m_Background != value) { m_Background = value; OnPropertyChanged("Background"); } }
        }

        [XmlIgnore]
        public Color Foreground
        {
            get { return m_Foreground; }
            set { if (m_Foreground != value) { m_Foreground = value; OnPropertyChanged("Foreground"); } }
        }

        /// <summary>Background as #AARRGGBB, so the alpha survives the XML round trip.</summary>
        [XmlElement("background", typeof(string))]
        public string BackgroundArgb
        {
            get { return ToArgbText(Background); }
            // Assigning through Background means the change notice is raised as "Background", and
            // only when the parsed colour differs from the current one.
            set { Background = FromArgbText(value); }
        }

        [XmlElement("foreground", typeof(string))]
        public string ForegroundArgb
        {
            get { return ToArgbText(Foreground); }
            set { Foreground = FromArgbText(value); }
        }

        private static string ToArgbText(Color c)
        {
            // Example: A=128, R=255, G=0, B=0 gives "#80FF0000"; each channel is always written as
            // two hex digits.
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", c.A, c.R, c.G, c.B);
        }

        private static Color FromArgbText(string text)
        {
            // All leading '#' signs are stripped and the rest is parsed as one hex number.
            // "80FF0000" gives 0x80FF0000, whose top byte becomes the alpha. Six digits such as
            // "FF0000" give alpha 0, which is fully transparent. Null input throws
            // NullReferenceException and non-hex text throws FormatException.
            return Color.FromArgb(int.Parse(text.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
        }
    }
}
