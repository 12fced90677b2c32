/*
 * LED driving modes, and the sub-modes used when following a playlist.
 */
namespace ZennoLix.Sign.Model
{
    public enum LEDMode
    {
        ByPlaylist,
        ByContent
    }

    public enum LEDPlaylistMode
    {
        Random,
        Static,
        SeriesColor
    }
}
