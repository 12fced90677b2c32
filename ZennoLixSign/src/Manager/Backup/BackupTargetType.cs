using ZennoLix.Sign.Model;

namespace ZennoLix.Sign.Manager.Backup
{
}
