/*
 * Handler for a change to one playloop item, given the playloop ID and item index.
 */
namespace ZennoLix.Sign.Manager
{
    public delegate void PlayloopItemChangedEventHandler(string strID, int index);
}
