namespace ZennoLix.Sign.Manager.Render
{
}
