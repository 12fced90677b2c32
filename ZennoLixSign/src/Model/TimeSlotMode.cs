/*
 * Time slot recurrence modes: repeating weekly or monthly, or on one specific day.
 */
using ZennoLix.Sign.Model.PresentationParser;
using ZennoLix.Sign.Model.Playloops;
using Newtonsoft.Json;
using System.Xml.Serialization;
using ZennoLix.Sign.Model;

namespace ZennoLix.Sign.Model
{
    public enum TimeSlotMode
    {
        Weekly, Monthly, SpecificDay
    }
}
