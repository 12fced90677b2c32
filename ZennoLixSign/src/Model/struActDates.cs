/*
 * Pairs a begin and an end date as one value; the constructor only assigns them, with no ordering
 * check.
 */
using System;

namespace ZennoLix.Sign.Model
{
    public struct struActDates
    {
        public DateTime BeginDate;
        public DateTime EndDate;

        public struActDates(DateTime beginDate, DateTime endDate)
        {
            BeginDate = beginDate;
            EndDate = endDate;
        }
    }
}
