using System;
using System.Text;

namespace ZennoLix.Utility
{
    /// <summary>
    /// A short id made from a point in time, safe in file and folder names (lower-case base 36 of
    /// the ticks). The same time gives the same id; NewFromTime() gives a fresh one on each call.
    /// </summary>
    public struct Id
    {
        private static readonly object s_lock = new object();
        private static long s_lastTicks;

        private readonly long m_ticks;

        private Id(long ticks)
        {
            m_ticks = ticks;
        }

        public static Id NewFromTime(DateTime time)
        {
            return new Id(time.Ticks);
        }

        /// <summary>An id from the current time, later than any id handed out before by this call.</summary>
        public static Id NewFromTime()
        {
            lock (s_lock)
            {
                long ticks = DateTime.Now.Ticks;
                if (ticks <= s_lastTicks)
                    ticks = s_lastTicks + 1;
                s_lastTicks = ticks;
                return new Id(ticks);
            }
        }

        public override string ToString()
        {
            const string digits = "0123456789abcdefghijklmnopqrstuvwxyz";
            long value = m_ticks;
            var sb = new StringBuilder();
            do
            {
                sb.Insert(0, digits[(int)(value % 36)]);
                value /= 36;
            } while (value > 0);
            return sb.ToString();
        }
    }
}
