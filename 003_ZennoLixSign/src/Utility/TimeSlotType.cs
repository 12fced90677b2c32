using ZennoLix.Sign.Manager.Utility;
using ZennoLix.Sign.Manager.ImageService;

namespace ZennoLix.Sign.Utility
{
}
