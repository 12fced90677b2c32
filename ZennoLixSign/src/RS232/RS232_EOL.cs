/*
 * Serial line endings; CR_AND_LF serializes as "CR+LF", since identifiers can't contain '+'.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace ZennoLix.Sign.RS232
{
    public enum RS232_EOL
    {
        [Description("CR")]
        [XmlEnum("CR")]
        CR,
        [XmlEnum("LF")]
        [Description("LF")]
        LF,
        [XmlEnum("CR+LF")]
        [Description("CR+LF")]
        CR_AND_LF
    }
}
