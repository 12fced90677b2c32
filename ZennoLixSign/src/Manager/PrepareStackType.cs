/*
 * Internal scopes for preparing: presentation, slide, timeslot, one playlist or all playlists.
 */
namespace ZennoLix.Sign.Manager
{
    enum PrepareStackType
    {
        Presentation,
        Slide,
        Timeslot,
        Playlist,
        All_Playlist
    }
}
