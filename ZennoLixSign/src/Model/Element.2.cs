using ZennoLix.Sign.Manager.Option;
using ZennoLix.Sign.Manager.PresentationManager;
using ZennoLix.Sign.Manager.Utility;
using ZennoLix.Sign.Model;

namespace ZennoLix.Sign.Model
{
}
