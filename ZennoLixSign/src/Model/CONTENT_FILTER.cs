/*
 * Bit flags for content kinds; Media | Text gives 3, meaning both kinds.
 */
using System;

namespace ZennoLix.Sign.Model
{
    [Flags]
    public enum CONTENT_FILTER
    {
        None = 0x00,
        Media = 0x01,
        Text = 0x02
    }
}
