/*
 * Holds a time window as two TimeSpan values plus an AllTimes flag; the constructor stores all
 * three without checking them.
 */
using System;

namespace ZennoLix.Sign.Model
{
    public struct struActTimes
    {
        public bool AllTimes;
        public TimeSpan BeginTime;
        public TimeSpan EndTime;

        public struActTimes(bool bAllTimes, TimeSpan beginTime, TimeSpan endTime)
        {
            AllTimes = bAllTimes;
            BeginTime = beginTime;
            EndTime = endTime;
        }

    }
}
