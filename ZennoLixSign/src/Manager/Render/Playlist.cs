using ZennoLix.Sign.Utility;
using ZennoLix.Sign.Model;

namespace ZennoLix.Sign.Manager.Render
{
}
