/*
 * Classifies players by connection kind; Unknown is the zero default value.
 */
namespace ZennoLix.Sign.Manager
{
    public enum PlayerCategory
    {
        Unknown, Transition, LAN, WAN, InnerCamera
    }
}
