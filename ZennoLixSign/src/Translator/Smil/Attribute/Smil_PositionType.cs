/*
 * Whether a position is absolute or relative; Absolute is the default.
 */
using System;

namespace ZennoLix.Sign.Translator.Smil.Attribute
{
    public enum Smil_PositionType
    {
        Absolute,
        Relative
    }
}
