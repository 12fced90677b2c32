namespace ZennoLix.Sign.Model
{
}
