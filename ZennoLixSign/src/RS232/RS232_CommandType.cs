/*
 * Serial command kinds: switch on, switch off, or send a value.
 */
namespace ZennoLix.Sign.RS232
{
    public enum RS232_CommandType
    {
        On,
        Off,
        Value
    }
}
