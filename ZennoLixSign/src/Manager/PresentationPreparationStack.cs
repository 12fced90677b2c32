using System.Collections.Generic;
using ZennoLix.Sign.Model;

namespace ZennoLix.Sign.Manager
{
    /// <summary>
    /// Presentations waiting to be preloaded, one stack per scope. Pop takes the narrowest scope
    /// first (Presentation, then Slide, Timeslot, Playlist, All_Playlist), last pushed first.
    /// Shared by the thread that fills it and the preload thread.
    /// </summary>
    internal class PresentationPreparationStack
    {
        private readonly SortedDictionary<PrepareStackType, List<Presentation>> _stacks = new SortedDictionary<PrepareStackType, List<Presentation>>();
        private readonly object _lock = new object();

        public void Push(PrepareStackType type, Presentation p)
        {
            lock (_lock)
            {
                List<Presentation> stack;
                if (!_stacks.TryGetValue(type, out stack))
                    _stacks[type] = stack = new List<Presentation>();
                stack.Add(p);
            }
        }

        public void Clear(PrepareStackType type)
        {
            lock (_lock) { _stacks.Remove(type); }
        }

        /// <summary>Null when every stack is empty.</summary>
        public object Pop()
        {
            lock (_lock)
            {
                foreach (var stack in _stacks.Values)
                {
                    if (stack.Count > 0)
                    {
                        var p = stack[stack.Count - 1];
                        stack.RemoveAt(stack.Count - 1);
                        return p;
                    }
                }
                return null;
            }
        }
    }
}
