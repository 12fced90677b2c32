/*
 * Kinds of time slot: one showing a presentation, or one turning the screen off.
 */
namespace ZennoLix.Sign.Manager.Utility
{
    public enum TimeSlotType
    {
        Presentation,
        ScreenOff
    }
}
