namespace ZennoLix.Sign.UI.Utility
{
}
