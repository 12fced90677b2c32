/*
 * Validates that input parses as a number within optional inclusive bounds, with a subclass preset
 * to 5 through 86400. The value is turned into text, parsed as a double and compared with
 * whichever bounds are set. Anything that fails to parse, falls outside or throws yields
 * ErrorMessage.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace ZennoLix.Sign.Utility.DataValidator
{
    public class DigitRangeValidator : BaseValidator
    {
        public double? UpperBound { get; set; }
        public double? LowerBound { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            ValidationResult result = null;
            // A null value becomes empty text, which fails to parse, so null is invalid.
            string strText = (value != null ? value.ToString() : string.Empty);

            try
            {
                double dbText;
                // Stays false when both bounds are null, so a validator with no bounds rejects
                // every value, even numeric ones.
                bool inRange = false;

                // This overload parses with the thread's current culture, not the cultureInfo
                // argument.
                if (strText != null && Double.TryParse(strText, out dbText))
                {
                    if (UpperBound != null && LowerBound != null)
                    {
                        // Both ends count as inside: with bounds 5 and 86400, "5" and "86400" pass
                        // while "4.9" fails.
                        if (dbText >= (double)LowerBound && dbText <= (double)UpperBound)
                            inRange = true;
                    }
                    else if (UpperBound != null && LowerBound == null)
                    {
                        if (dbText <= (double)UpperBound)
                            inRange = true;
                    }
                    else if (UpperBound == null && LowerBound != null)
                    {
                        if (dbText >= (double)LowerBound)
                            inRange = true;
                    }
                }

                result = (inRange ? new ValidationResult(true, null)
                                  : new ValidationResult(false, ErrorMessage));
            }
            catch (Exception)
            {
                result = new ValidationResult(false, ErrorMessage);
            }

            return result;
        }
    }

    public class DefaultDigitRangeValidator : DigitRangeValidator
    {
        public DefaultDigitRangeValidator()
        {
            // Inclusive, so 5 and 86400 pass and 4 and 86401 fail.
            UpperBound = 86400;
            LowerBound = 5;
        }
    }
}
