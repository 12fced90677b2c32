using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Manager.Option;
using ZennoLix.Sign.Manager.Utility;
using ZennoLix.Sign.Model.Evaluator;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Utility;

namespace ZennoLix.Sign.Model
{
}
