using ZennoLix.Sign.Manager.Utility;
using ZennoLix.Sign.Model.PresentationParser;
using ZennoLix.Sign.Render;

namespace ZennoLix.Sign.Manager.Render
{
}
