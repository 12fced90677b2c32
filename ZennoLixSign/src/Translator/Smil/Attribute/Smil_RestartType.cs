/*
 * SMIL restart values numbered from 0x01, so default 0 matches no named member.
 */
using System;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Attribute
{
    public enum Smil_RestartType
    {
        [XmlEnum("always")]Always=0x01,
        [XmlEnum("whenNotActive")]WhenNotActive=0x02,
        [XmlEnum("never")]Never=0x03
    }
}
