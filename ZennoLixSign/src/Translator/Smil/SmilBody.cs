/*
 * Declares a public class with no members.
 */
using ZennoLix.Sign.Translator.Smil.Attribute;
using ZennoLix.Sign.Translator.Smil.Element.TimeContainerElement;

namespace ZennoLix.Sign.Translator.Smil
{
    public class SmilBody
    { }
}
