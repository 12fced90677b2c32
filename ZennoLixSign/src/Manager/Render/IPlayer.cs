using ZennoLix.Sign.Manager.Utility;
using ZennoLix.Sign.Utility;

namespace ZennoLix.Sign.Manager.Render
{
}
