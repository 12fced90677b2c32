/*
 * Declares the two export modes and three event delegates, two parameterless and one taking a
 * string ID.
 */
namespace ZennoLix.Sign.Manager
{
    public enum ExportMode
    {
        USB,
        NETWORK
    }

    public delegate void LoadStartEventHandler();

    public delegate void LoadCompletedEventHandler();

    public delegate void BgmChangedEventHandler(string strID);
}
