/*
 * A Dictionary subclass that adds no members and behaves exactly as Dictionary.
 */
using System.Collections.Generic;

namespace ZennoLix.Collections
{
    public class SmartDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
