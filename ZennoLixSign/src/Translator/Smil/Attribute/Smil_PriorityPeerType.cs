/*
 * SMIL priority-class peer attribute values; Stop, the zero default, is written as "stop".
 */
using System;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Attribute
{
    public enum Smil_PriorityPeerType
    {
        [XmlEnum("stop")]Stop,
        [XmlEnum("pause")]Pause,
        [XmlEnum("defer")]Defer,
        [XmlEnum("never")]Never
    }
}
