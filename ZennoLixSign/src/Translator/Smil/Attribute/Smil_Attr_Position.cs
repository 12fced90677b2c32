/*
 * Writes region sizes, sound levels and colours as SMIL attribute text. Each type keeps its value
 * and formats it in ToString with invariant digits.
 */
using System.Globalization;

namespace ZennoLix.Sign.Translator.Smil.Attribute
{
    /// <summary>
    /// A region length or offset in pixels ("1920"), or in percent ("50%") when relative.
    /// </summary>
    public class Smil_Attr_Position
    {
        public Smil_PositionType Type { get; private set; }
        public int Value { get; private set; }

        public Smil_Attr_Position(int value, Smil_PositionType type = Smil_PositionType.Absolute)
        {
            Value = value;
            Type = type;
        }

        /// <summary>
        /// A plain int is an absolute pixel count, so 1920 writes "1920". A percentage needs the
        /// constructor with Relative, and 50 then writes "50%".
        /// </summary>
        public static implicit operator Smil_Attr_Position(int pixels)
        {
            return new Smil_Attr_Position(pixels);
        }

        public override string ToString()
        {
            return Value.ToString(CultureInfo.InvariantCulture) + (Type == Smil_PositionType.Relative ? "%" : "");
        }
    }

    /// <summary>
    /// A region soundLevel: a percentage of the recorded level ("100%"), or an absolute level.
    /// </summary>
    public class Smil_Attr_SoundLevel
    {
        public SoundLevelType Type { get; private set; }
        public int Value { get; private set; }

        public static implicit operator Smil_Attr_SoundLevel(int percent)
        {
            // The int conversion always makes a relative level, so 100 writes "100%".
            return new Smil_Attr_SoundLevel() { Value = percent, Type = SoundLevelType.Relative };
        }

        public override string ToString()
        {
            return Value.ToString(CultureInfo.InvariantCulture) + (Type == SoundLevelType.Relative ? "%" : "");
        }
    }

    /// <summary>
    /// A SMIL colour: "transparent", "#RRGGBB" when opaque, "#AARRGGBB" otherwise.
    /// </summary>
    public class Smil_Attr_Color
    {
        public byte A { get; private set; }
        public byte R { get; private set; }
        public byte G { get; private set; }
        public byte B { get; private set; }

        public Smil_Attr_Color(byte a, byte r, byte g, byte b)
        {
            A = a; R = r; G = g; B = b;
        }

        /// <summary>
        /// The WPF colour converts by copying its four channels; the GDI+ colour below does the
        /// same.
        /// </summary>
        public static implicit operator Smil_Attr_Color(System.Windows.Media.Color c)
        {
            return new Smil_Attr_Color(c.A, c.R, c.G, c.B);
        }

        public static implicit operator Smil_Attr_Color(System.Drawing.Color c)
        {
            return new Smil_Attr_Color(c.A, c.R, c.G, c.B);
        }

        public override string ToString()
        {
            // Zero alpha writes "transparent" whatever the RGB bytes hold.
            if (A == 0)
                return "transparent";
            // Full alpha is dropped from the text: R 255, G 0, B 0 writes "#FF0000".
            if (A == 255)
                return string.Format("#{0:X2}{1:X2}{2:X2}", R, G, B);
            // Partial alpha leads the other channels: A 128, R 255, G 0, B 0 writes "#80FF0000".
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }
}
