using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Utility;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Model
{
}
