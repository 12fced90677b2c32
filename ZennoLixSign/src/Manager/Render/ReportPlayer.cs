using ZennoLix.Sign.Utility;

namespace ZennoLix.Sign.Manager.Render
{
}
