/*
 * Sets up a regex validator that accepts only strings of one or more digits.
 */
using System.Windows.Controls;

namespace ZennoLix.Sign.Utility.DataValidator
{
    public class DigitOnlyValidator : RegexValidator
    {
        public DigitOnlyValidator()
        {
            MaskPattern = @"^\d+$";
        }
    }
}
