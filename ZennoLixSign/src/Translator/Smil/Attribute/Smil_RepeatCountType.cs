/*
 * How a repeat count is given: unset, a number, or indefinite.
 */
using System;

namespace ZennoLix.Sign.Translator.Smil.Attribute
{
    public enum Smil_RepeatCountType
    {
        None,
        Numeric,
        Indefinite
    }
}
