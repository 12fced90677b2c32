using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Manager.Playlist;
using ZennoLix.Sign.Model.PresentationParser;
using ZennoLix.Sign.Model.Playloops;
using System.Xml.Serialization;
using ZennoLix.Sign.Model;

namespace ZennoLix.Sign.Model
{
}
