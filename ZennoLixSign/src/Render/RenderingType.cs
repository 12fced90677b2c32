using ZennoLix.Sign.Model.PresentationParser;

namespace ZennoLix.Sign.Render
{
}
