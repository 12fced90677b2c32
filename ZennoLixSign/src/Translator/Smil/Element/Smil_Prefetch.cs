/*
 * Adds nothing to Smil_Media_Base; its type alone makes time containers write it as <prefetch>.
 */
using System.Xml.Serialization;
using ZennoLix.Sign.Translator.Smil.Element.MediaElement;

namespace ZennoLix.Sign.Translator.Smil.Element
{
    public class Smil_Prefetch : Smil_Media_Base
    {
        public Smil_Prefetch()
            : base()
        { }
    }
}
