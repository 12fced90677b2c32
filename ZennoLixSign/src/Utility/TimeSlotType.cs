using ZennoLix.Sign.Manager.Utility;

namespace ZennoLix.Sign.Utility
{
}
