
/*
 * Button light behaviours: blinking, or held permanently on or off.
 */
namespace ZennoLix.Sign.Model
{
    public enum ButtonEffect
    {
        Blink, AlwaysOn, AlwaysOff
    }
}
