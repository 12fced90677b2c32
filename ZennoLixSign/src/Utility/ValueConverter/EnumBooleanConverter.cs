/*
 * Binds an enum property to checkable booleans. Convert reports whether the value equals the enum
 * member named by the string parameter. ConvertBack returns that member when the bool is true.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace ZennoLix.Sign.Utility.ValueConverter
{
    public class EnumBooleanConverter : IValueConverter
    {
        public object Convert(
            object value, 
            Type targetType, 
            object parameter, 
            CultureInfo culture)
        {
            var parameterString = parameter as string;

            if (parameterString == null)
                return DependencyProperty.UnsetValue;

            // value must be non-null, since its runtime type drives both the check and the parse.
            if (Enum.IsDefined(value.GetType(), value) == false)
                return DependencyProperty.UnsetValue;

            // Throws ArgumentException when the parameter names no member of the value's enum
            // type; matching is case-sensitive.
            object parameterValue = Enum.Parse(value.GetType(), parameterString);

            return parameterValue.Equals(value);
        }

        public object ConvertBack(
            object value, 
            Type targetType, 
            object parameter, 
            CultureInfo culture)
        {
            // An unchecked control leaves the source untouched, so only the newly checked member
            // is written back.
            if (value.Equals(false))
                return Binding.DoNothing;

            var parameterString = parameter as string;

            if (parameterString == null)
                return DependencyProperty.UnsetValue;

            // Parses against targetType, the bound property's enum type.
            return Enum.Parse(targetType, parameterString);
        }
    }
}
