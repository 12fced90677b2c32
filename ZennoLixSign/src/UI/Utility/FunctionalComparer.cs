/*
 * Turns a comparison function into an IComparer<T>. Compare passes both arguments through
 * unchanged, so the function's sign (negative, zero or positive) alone decides the order.
 */
using System;
using System.Collections.Generic;

namespace ZennoLix.Sign.UI.Utility
{
    /// <summary>
    /// An IComparer built from a comparison function, for CommonAPIs.AddSorted.
    /// </summary>
    public class FunctionalComparer<T> : IComparer<T>
    {
        private readonly Func<T, T, int> _comparer;

        public FunctionalComparer(Func<T, T, int> comparer)
        {
            _comparer = comparer;
        }

        public static IComparer<T> Create(Func<T, T, int> comparer)
        {
            return new FunctionalComparer<T>(comparer);
        }

        public int Compare(T x, T y)
        {
            return _comparer(x, y);
        }
    }
}
