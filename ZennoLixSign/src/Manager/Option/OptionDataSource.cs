using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model;

namespace ZennoLix.Sign.Manager.Option
{
}
