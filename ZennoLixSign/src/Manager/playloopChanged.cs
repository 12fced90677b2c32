/*
 * Handler signature for playloop changes, identified only by string ID.
 */
namespace ZennoLix.Sign.Manager
{
    public delegate void PlayloopChangedEventHandler(string strID);
}
