using ZennoLix.Sign.Utility;

namespace ZennoLix.Sign.Setting.Models
{
}
