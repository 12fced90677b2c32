using ZennoLix.Sign.Model;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Utility;

namespace ZennoLix.Sign.Render
{
}
