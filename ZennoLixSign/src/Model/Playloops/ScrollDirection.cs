/*
 * Text scroll directions; None is the zero default, meaning no scrolling.
 */
namespace ZennoLix.Sign.Model.Playloops
{
    public enum ScrollDirection
    {
        None,
        Left,
        Right,
        Up,
        Down
    }
}
