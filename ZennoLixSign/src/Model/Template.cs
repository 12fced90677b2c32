/*
 * Template behaviour enums. TemplateSpecialType starts at 0x01, so default(TemplateSpecialType),
 * which is 0, matches no member.
 */
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model.Playloops;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Model
{
    public enum TemplateSpecialType
    {
        None = 0x01,
        LegacySD = 0x02,
        OneSlideWithDeviceTrigger = 0x08
    }

    public enum PlaybackBehavior
    {
        Once, Loop
    }
}
