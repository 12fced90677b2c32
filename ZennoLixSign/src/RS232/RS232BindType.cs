/*
 * Serial binding target, written to XML as lowercase "playlist" or "player".
 */
using System.Xml.Serialization;

namespace ZennoLix.Sign.RS232
{
    public enum RS232BindType
    {
        [XmlEnum("playlist")]
        Playlist,
        [XmlEnum("player")]
        Player
    }
}
