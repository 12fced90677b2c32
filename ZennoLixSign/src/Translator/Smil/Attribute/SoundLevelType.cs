/*
 * Sound level given absolutely or relatively; Absolute is the default.
 */
using System;

namespace ZennoLix.Sign.Translator.Smil.Attribute
{
    public enum SoundLevelType{
        Absolute,
        Relative
    }
}
