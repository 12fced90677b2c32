using System.Globalization;

namespace ZennoLix.Sign.Translator.Smil.Attribute
{
    /// <summary>
    /// A SMIL repeatCount value: a number or "indefinite"; None gives null, so the attribute is left out.
    /// </summary>
    public class Smil_Attr_RepeatCount
    {
        public Smil_RepeatCountType Type { get; private set; }
        public int Count { get; private set; }

        public static implicit operator Smil_Attr_RepeatCount(Smil_RepeatCountType type)
        {
            return new Smil_Attr_RepeatCount() { Type = type };
        }

        public static implicit operator Smil_Attr_RepeatCount(int count)
        {
            return new Smil_Attr_RepeatCount() { Type = Smil_RepeatCountType.Numeric, Count = count };
        }

        public override string ToString()
        {
            switch (Type)
            {
                case Smil_RepeatCountType.Numeric:
                    return Count.ToString(CultureInfo.InvariantCulture);
                case Smil_RepeatCountType.Indefinite:
                    return "indefinite";
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// The pause between two sends of an RS232 command, in milliseconds as RS232Protocol keeps it.
    /// </summary>
    public class Smil_Attr_RepeatInterval
    {
        public int Milliseconds { get; private set; }

        public static implicit operator Smil_Attr_RepeatInterval(int milliseconds)
        {
            return new Smil_Attr_RepeatInterval() { Milliseconds = milliseconds };
        }

        public override string ToString()
        {
            return Milliseconds.ToString(CultureInfo.InvariantCulture);
        }
    }
}
