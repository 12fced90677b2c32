using ZennoLix.Sign.Manager.Utility;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Utility;

namespace ZennoLix.Sign.Model
{
}
