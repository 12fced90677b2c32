namespace ZennoLix.Sign.Model.Evaluator
{
}
