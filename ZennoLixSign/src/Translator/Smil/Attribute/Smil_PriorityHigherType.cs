/*
 * SMIL priority-class higher attribute values, written as "pause" or "stop".
 */
using System;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Attribute
{
    public enum Smil_PriorityHigherType
    {
        [XmlEnum("pause")]Pause,
        [XmlEnum("stop")]Stop
    }
}
