using ZennoLix.Sign.Manager.PresentationManager;
using ZennoLix.Sign.Manager.Utility;
using ZennoLix.Sign.Utility;
using ZennoLix.Sign.Manager.WAN;

namespace ZennoLix.Sign.Manager.Render
{
}
