using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil
{
}
