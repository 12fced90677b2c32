/*
 * Export destinations: a player, a USB drive or a server; Unknown is zero.
 */
namespace ZennoLix.Sign.Synchronizer
{
    public enum ExportMode
    {
        Unknown,
        Player,
        USB,
        SERVER
    }
}
