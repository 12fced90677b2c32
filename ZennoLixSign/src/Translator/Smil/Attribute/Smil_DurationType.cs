using System;

namespace ZennoLix.Sign.Translator.Smil.Attribute
{
    /// <summary>
    /// The Int16 base makes values and casts of this enum 16-bit.
    /// </summary>
    public enum Smil_DurationType : Int16
    {
        None,
        ClockValue,
        Indefinite,
        /// <summary>SMIL dur="media": as long as the media itself.</summary>
        Media
    }
}
