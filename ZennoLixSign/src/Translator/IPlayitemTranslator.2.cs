using System.Xml.Serialization;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Manager.Playlist;
using ZennoLix.Sign.Manager.Timeline;
using ZennoLix.Sign.Manager.Utility;
using ZennoLix.Sign.Manager.ViewModel;
using ZennoLix.Sign.Utility;

namespace ZennoLix.Sign.Translator
{
}
