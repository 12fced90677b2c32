#region Using Directives

using ZennoLix.Sign.Model;

#endregion

namespace ZennoLix.Sign.Model.PresentationParser
{
}
