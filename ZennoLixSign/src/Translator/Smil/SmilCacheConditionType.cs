/*
 * Internal SMIL cache condition kinds: All, the zero default, or AnyOneOfAll.
 */
namespace ZennoLix.Sign.Translator.Smil
{
    enum SmilCacheConditionType
    {
        All,
        AnyOneOfAll
    }
}
