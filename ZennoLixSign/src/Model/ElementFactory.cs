using ZennoLix.Sign.Utility;
using ZennoLix.Sign.Model.Playloops;

namespace ZennoLix.Sign.Model
{
}
