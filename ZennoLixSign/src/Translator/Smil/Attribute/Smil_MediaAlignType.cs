/*
 * SMIL mediaAlign values, stored as Int16, in row-major order over a 3x3 grid.
 */
using System;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Attribute
{
    public enum Smil_MediaAlignType : Int16
    {
        /// <summary>
        /// Row is value / 3 and column is value % 3: Center is 4, so row 1, column 1.
        /// </summary>
        [XmlEnum("topLeft")]TopLeft,
        [XmlEnum("topMid")]TopMid,
        [XmlEnum("topRight")]TopRight,
        [XmlEnum("midLeft")]MidLeft,
        [XmlEnum("center")]Center,
        [XmlEnum("midRight")]MidRight,
        [XmlEnum("bottomLeft")]BottomLeft,
        [XmlEnum("bottomMid")]BottomMid,
        [XmlEnum("bottomRight")]BottomRight
    }
}
