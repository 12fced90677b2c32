/*
 * Transitions between items: none, fade-in, or horizontal or vertical bar wipes.
 */
namespace ZennoLix.Sign.Model.Playloops
{
    public enum TransitionType
    {
        None,
        FadeIn,
        BarWipeLeftToRight,
        BarWipeTopToButtom
    }
}
