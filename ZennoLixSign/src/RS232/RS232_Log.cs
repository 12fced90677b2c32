namespace ZennoLix.Sign.RS232
{
}
