/*
 * SMIL fit attribute values; None has no XmlEnum, so XmlSerializer writes it as "None".
 */
using System;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Attribute
{
    public enum Smil_FitType
    {
        None,
        [XmlEnum("fill")]Fill,
        [XmlEnum("hidden")]Hidden,
        [XmlEnum("meet")]Meet,
        [XmlEnum("meetBest")]MeetBest,
        [XmlEnum("scroll")]Scroll,
        [XmlEnum("slice")]Slice
    }
}
