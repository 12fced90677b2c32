using ZennoLix.Sign.Manager.Utility;
using ZennoLix.Sign.Utility;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Model.PresentationParser
{
}
