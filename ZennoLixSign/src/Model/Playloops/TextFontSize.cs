/*
 * Three relative text sizes; Small is zero, so it is the default.
 */
namespace ZennoLix.Sign.Model.Playloops
{
    public enum TextFontSize
    {
        Small,
        Normal,
        Large
    }
}
