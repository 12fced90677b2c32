namespace ZenreVik.UI.Utility
{
    /// <summary>What a new ticker shows: a text file (TickerPlayitem) or a widget.</summary>
    public enum TickerMode
    {
        TextFile = 0,
        Widget = 1
    }
}
