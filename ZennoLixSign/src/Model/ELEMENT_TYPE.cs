/*
 * Element kinds on a layout; Unknown is the zero default.
 */
namespace ZennoLix.Sign.Model
{
    public enum ELEMENT_TYPE
    {
        Unknown, Text, Playloop, Logo, BackgroundMusic
    }

}
