/*
 * Builds the text of SMIL begin and end attributes from timing items: offsets, access keys,
 * another element's begin or end, and wallclock times. Smil_Attr_Timing keeps the items in the
 * order added and joins what each item's ToString returns. Each item class formats itself in its
 * own ToString override.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using ZennoLix.Sign.Translator.Smil.Element.TimeContainerElement;

namespace ZennoLix.Sign.Translator.Smil.Attribute
{
    /// <summary>
    /// A SMIL begin/end value list: the items joined with ";". ToString gives null when empty, so
    /// the attribute is left out.
    /// </summary>
    public class Smil_Attr_Timing
    {
        private List<Smil_TimingItem> m_items = new List<Smil_TimingItem>();

        /// <summary>
        /// A bare int is wrapped as an offset item, so Add(0) contributes "0".
        /// </summary>
        public void Add(int offsetSeconds)
        {
            m_items.Add(new Smil_TimingItem_Offset(offsetSeconds));
        }

        public void Add(Smil_TimingItem item)
        {
            m_items.Add(item);
        }

        public override string ToString()
        {
            if (m_items.Count == 0)
                return null;
            // Items are joined in order: Add(0) and then an Event for gpio0 with End give
            // "0;gpio0.end".
            return string.Join(";", m_items.Select(i => i.ToString()));
        }
    }

    /// <summary>
    /// Has no members. The join calls ToString, so a new item kind has to override it; otherwise
    /// object.ToString would write the type name.
    /// </summary>
    public abstract class Smil_TimingItem
    {
    }

    /// <summary>An offset in seconds, e.g. "0".</summary>
    public class Smil_TimingItem_Offset : Smil_TimingItem
    {
        private int m_seconds;

        public Smil_TimingItem_Offset(int seconds)
        {
            m_seconds = seconds;
        }

        public override string ToString()
        {
            return m_seconds.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A key press on the player, e.g. "accesskey(a)".</summary>
    public class Smil_TimingItem_AccessKey : Smil_TimingItem
    {
        private string m_key;

        public Smil_TimingItem_AccessKey(string key)
        {
            m_key = key;
        }

        public override string ToString()
        {
            // The key is written as given, so "a" gives "accesskey(a)".
            return "accesskey(" + m_key + ")";
        }
    }

    /// <summary>The begin or end of another element, e.g. "gpio0.end".</summary>
    public class Smil_TimingItem_Event : Smil_TimingItem
    {
        public enum Smil_TimingItem_EventType
        {
            Begin,
            End
        }

        private string m_elementId;
        private Smil_TimingItem_EventType m_type;

        public Smil_TimingItem_Event(string elementId, Smil_TimingItem_EventType type)
        {
            m_elementId = elementId;
            m_type = type;
        }

        /// <summary>
        /// Takes the container's Id, so the text names that element.
        /// </summary>
        public Smil_TimingItem_Event(Smil_TimeContainer_Base element, Smil_TimingItem_EventType type)
            : this(element.Id, type)
        {
        }

        public override string ToString()
        {
            // Begin gives "gpio0.begin" and End gives "gpio0.end".
            return m_elementId + (m_type == Smil_TimingItem_EventType.Begin ? ".begin" : ".end");
        }
    }

    /// <summary>
    /// A wallclock time, repeated by a period when one is given:
    /// "wallclock(R/2007-01-01T09:00:00+w3/P1W)", "wallclock(R/2007-01-15T09:00:00/P1M)",
    /// or once: "wallclock(2015-03-01T09:00:00)". A repeat count of 0 repeats without end;
    /// a weekday 1 (Monday) to 7 (Sunday) picks that weekday on or after the date.
    /// </summary>
    public class Smil_TimingItem_Wallclock : Smil_TimingItem
    {
        private int m_repeatCount;
        private DateTime m_start;
        private short m_weekday;
        /// <summary>
        /// These are the period parts; ToString writes only those above zero.
        /// </summary>
        private int m_years, m_months, m_weeks, m_days, m_hours, m_minutes, m_seconds;

        public Smil_TimingItem_Wallclock(int repeatCount, DateTime start, short weekday, int years, int months, int weeks, int days, int hours, int minutes, int seconds)
        {
            m_repeatCount = repeatCount;
            m_start = start;
            m_weekday = weekday;
            m_years = years;
            m_months = months;
            m_weeks = weeks;
            m_days = days;
            m_hours = hours;
            m_minutes = minutes;
            m_seconds = seconds;
        }

        public override string ToString()
        {
            // Uses a 24-hour clock with invariant digits and no zone offset: 2007-01-15 09:00
            // gives "2007-01-15T09:00:00".
            string time = m_start.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
            // Weekday 3 adds "+w3"; 0 or less adds nothing.
            if (m_weekday > 0)
                time += "+w" + m_weekday.ToString(CultureInfo.InvariantCulture);

            string period = string.Empty;
            if (m_years > 0) period += m_years + "Y";
            if (m_months > 0) period += m_months + "M";
            if (m_weeks > 0) period += m_weeks + "W";
            if (m_days > 0) period += m_days + "D";
            string clock = string.Empty;
            if (m_hours > 0) clock += m_hours + "H";
            if (m_minutes > 0) clock += m_minutes + "M";
            if (m_seconds > 0) clock += m_seconds + "S";
            // The clock parts follow a T, which tells minutes from months: months 1 and minutes 30
            // give "1MT30M".
            if (clock.Length > 0) period += "T" + clock;

            // When every period part is 0 or less, the time is written once and the repeat count
            // is not used.
            if (period.Length == 0)
                return "wallclock(" + time + ")";

            // A count of 0 or less writes a bare R, repeating without end; 5 writes "R5". Start
            // 2007-01-01 09:00, weekday 3, weeks 1 and count 0 give
            // "wallclock(R/2007-01-01T09:00:00+w3/P1W)".
            string repeat = m_repeatCount > 0 ? "R" + m_repeatCount : "R";
            return "wallclock(" + repeat + "/" + time + "/P" + period + ")";
        }
    }
}
