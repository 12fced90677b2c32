/*
 * Generic memento: Restore applies saved state to the target and returns another memento.
 */
namespace ZennoLix.Sign.Model
{
    public interface IMemento<T>
    {
        IMemento<T> Restore(T target);
    }
}
