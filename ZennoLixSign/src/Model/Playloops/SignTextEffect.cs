/*
 * Text animation effects: none, crawl or scroll; None is the default.
 */
namespace ZennoLix.Sign.Model.Playloops
{
    public enum SignTextEffect
    {
        None,
        Crawl,
        Scroll
    }
}
