/*
 * Handler signature for ticker changes, passing the changed ticker's string ID.
 */
namespace ZennoLix.Sign.Manager
{
    public delegate void TickerChangedEventHandler(string strID);
}
