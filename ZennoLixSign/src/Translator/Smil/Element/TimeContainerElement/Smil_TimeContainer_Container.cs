/*
 * Excl, par and seq containers add no members; their type alone picks the serialized element name.
 */
using ZennoLix.Sign.Translator.Smil.Element.TimeContainerElement;

namespace ZennoLix.Sign.Translator.Smil.Element.TimeContainerElement
{
    public class Smil_TimeContainer_Excl : Smil_TimeContainer_Base
    { }

    public class Smil_TimeContainer_Par : Smil_TimeContainer_Base
    { }

    public class Smil_TimeContainer_Seq : Smil_TimeContainer_Base
    { }
}
