namespace ZennoLix.Sign.Manager.Utility
{
}
