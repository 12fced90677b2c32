/*
 * Text direction: left-to-right, the zero default, or right-to-left.
 */
namespace ZennoLix.Sign.Model.Playloops
{
    public enum TextWritingDirection
    {
        LeftToRight,
        RightToLeft
    }
}
