using System;

namespace ZennoLix.Utility
{
    /// <summary>
    /// A unique id for a SMIL element, usable as xml:id and in event values ("id.end"): it starts
    /// with a letter and holds no '.'.
    /// </summary>
    public struct SmilEventId
    {
        private readonly string m_value;

        private SmilEventId(string value)
        {
            m_value = value;
        }

        public static SmilEventId New()
        {
            return new SmilEventId("e" + Guid.NewGuid().ToString("N"));
        }

        public override string ToString()
        {
            return m_value;
        }
    }
}
