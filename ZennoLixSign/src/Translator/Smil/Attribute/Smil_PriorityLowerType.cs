/*
 * SMIL priority-class lower attribute values, written as "defer" or "never".
 */
using System;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Attribute
{
    public enum Smil_PriorityLowerType
    {
        [XmlEnum("defer")]Defer,
        [XmlEnum("never")]Never
    }
}
