/*
 * Handler for a playloop's preview index change; only the ID is passed, so handlers read the index
 * themselves.
 */
namespace ZennoLix.Sign.Manager
{
    public delegate void PlayloopPreviewIndexChangedEventHandler(string strID);
}
