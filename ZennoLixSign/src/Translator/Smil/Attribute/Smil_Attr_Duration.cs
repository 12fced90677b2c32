/*
 * Holds a SMIL dur value as a kind plus a seconds count. It is built from an int, a double, a kind
 * or parsed text, and ToString turns it back into attribute text. Equality compares the kind, and
 * the seconds only for clock values.
 */
using System;
using System.Globalization;

namespace ZennoLix.Sign.Translator.Smil.Attribute
{
    /// <summary>
    /// A SMIL dur value: a clock value in seconds ("7s", "0.01s"), "indefinite" or "media".
    /// ToString gives null for None, so the proxy properties leave the attribute out.
    /// </summary>
    public class Smil_Attr_Duration
    {
        public Smil_DurationType Type { get; private set; }
        public double Seconds { get; private set; }

        public Smil_Attr_Duration(Smil_DurationType type, double seconds = 0)
        {
            Type = type;
            Seconds = seconds;
        }

        /// <summary>
        /// An int or a double becomes a clock value, so assigning 7 writes "7s".
        /// </summary>
        public static implicit operator Smil_Attr_Duration(int seconds)
        {
            return new Smil_Attr_Duration(Smil_DurationType.ClockValue, seconds);
        }

        public static implicit operator Smil_Attr_Duration(double seconds)
        {
            return new Smil_Attr_Duration(Smil_DurationType.ClockValue, seconds);
        }

        /// <summary>
        /// A bare kind such as Indefinite gets 0 seconds, which ToString does not use.
        /// </summary>
        public static implicit operator Smil_Attr_Duration(Smil_DurationType type)
        {
            return new Smil_Attr_Duration(type);
        }

        /// <summary>Reads the text back: "indefinite", "media", "7s" or a plain number of seconds.</summary>
        public static explicit operator Smil_Attr_Duration(string text)
        {
            // Null and "" give None, whose ToString is null again, so an absent attribute reads
            // back as absent.
            if (string.IsNullOrEmpty(text))
                return new Smil_Attr_Duration(Smil_DurationType.None);
            if (text == "indefinite")
                return new Smil_Attr_Duration(Smil_DurationType.Indefinite);
            if (text == "media")
                return new Smil_Attr_Duration(Smil_DurationType.Media);
            // Any other text must be a number, parsed with a dot as separator. TrimEnd drops every
            // trailing s, so "0.01s" gives 0.01. Text such as "abc" makes double.Parse throw
            // FormatException.
            return new Smil_Attr_Duration(Smil_DurationType.ClockValue,
                double.Parse(text.TrimEnd('s'), CultureInfo.InvariantCulture));
        }

        public static bool operator ==(Smil_Attr_Duration a, Smil_Attr_Duration b)
        {
            // Both sides are cast to object so this null test does not call this operator again.
            // Two nulls are equal; one null is not.
            if ((object)a == null || (object)b == null)
                return (object)a == (object)b;
            // Two Indefinite values are equal whatever Seconds holds.
            return a.Type == b.Type && (a.Type != Smil_DurationType.ClockValue || a.Seconds == b.Seconds);
        }

        public static bool operator !=(Smil_Attr_Duration a, Smil_Attr_Duration b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            // A non-duration object becomes null through as, so Equals gives false for it.
            return this == (obj as Smil_Attr_Duration);
        }

        public override int GetHashCode()
        {
            return Type.GetHashCode() ^ Seconds.GetHashCode();
        }

        public override string ToString()
        {
            switch (Type)
            {
                case Smil_DurationType.ClockValue:
                    // Up to three decimals, with a dot whatever the culture: 0.01 gives "0.01s",
                    // 1.23456 gives "1.235s" and 7 gives "7s".
                    return Seconds.ToString("0.###", CultureInfo.InvariantCulture) + "s";
                case Smil_DurationType.Indefinite:
                    return "indefinite";
                case Smil_DurationType.Media:
                    return "media";
                default:
                    // None and any other value give null, so the attribute is left out.
                    return null;
            }
        }
    }
}
