using ZennoLix.Sign.Manager.Playlist;
using ZennoLix.Sign.Manager.Utility;
using ZennoLix.Sign.Manager.ViewModel;
using ZennoLix.Sign.Utility;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Model.PresentationParser
{
}
