using ZennoLix.Sign.Utility;

namespace ZennoLix.Sign.Utility.Render
{
}
