/*
 * Hours of the day for UI controls; each Description is two-digit text that keeps the leading zero
 * a plain int format would drop.
 */
using System.ComponentModel;

namespace ZennoLix.Sign.UI.Controls
{
    public enum HourValues
    {
        /// <summary>
        /// Values run 0 to 23 in order, so an int cast gives the hour: H_07 is 7, shown as "07".
        /// </summary>
        [Description("00")]
        H_00,
        [Description("01")]
        H_01,
        [Description("02")]
        H_02,
        [Description("03")]
        H_03,
        [Description("04")]
        H_04,
        [Description("05")]
        H_05,
        [Description("06")]
        H_06,
        [Description("07")]
        H_07,
        [Description("08")]
        H_08,
        [Description("09")]
        H_09,
        [Description("10")]
        H_10,
        [Description("11")]
        H_11,
        [Description("12")]
        H_12,
        [Description("13")]
        H_13,
        [Description("14")]
        H_14,
        [Description("15")]
        H_15,
        [Description("16")]
        H_16,
        [Description("17")]
        H_17,
        [Description("18")]
        H_18,
        [Description("19")]
        H_19,
        [Description("20")]
        H_20,
        [Description("21")]
        H_21,
        [Description("22")]
        H_22,
        /// <summary>
        /// The last member is 23; casting a larger int still compiles but gives an unnamed value.
        /// </summary>
        [Description("23")]
        H_23
    }
}
