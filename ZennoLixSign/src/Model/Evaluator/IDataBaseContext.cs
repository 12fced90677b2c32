using ZennoLix.Sign.Model;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using ZennoLix.Sign.Model.PresentationParser;

namespace ZennoLix.Sign.Model.Evaluator
{
}
