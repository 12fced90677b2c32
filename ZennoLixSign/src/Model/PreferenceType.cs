/*
 * Input control kinds used to edit a preference, from text box to password.
 */
using System.Collections.Generic;

namespace ZennoLix.Sign.Model
{
    public enum PreferenceType
    {
        Text,
        Combo,
        List,
        Color,
        Checkbox,
        Radio,
        Date,
        Password,
    }
}
