/*
 * What the user is adding; None, the zero default, means nothing is being added.
 */
namespace ZennoLix.Sign.Manager.Utility
{
    public enum EnumAddMode
    {
        None,
        Playlist,
        TimeSlot,
        Slide,
        Interactivity
    }

}
