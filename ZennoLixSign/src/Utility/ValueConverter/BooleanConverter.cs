/*
 * Maps bool binding values to one of two configured values of any type and back. Two presets
 * invert a bool and map true to Collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace ZennoLix.Sign.Utility.ValueConverter
{
    public class BooleanConverter<T> : IValueConverter
    {
        public BooleanConverter(T trueValue, T falseValue)
        {
            this.TrueConvertTo  = trueValue;
            this.FalseConvertTo = falseValue;
        }

        public T TrueConvertTo  { get; set; }
        public T FalseConvertTo { get; set; }

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool value yields FalseConvertTo.
            return value is bool && (bool)value ? this.TrueConvertTo : this.FalseConvertTo;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns true only for a value equal to TrueConvertTo; for the bool inverter,
            // converting back false gives true.
            return value is T && ((T)value).Equals(this.TrueConvertTo);
        }
    }

    public sealed class BooleanToInvertBooleanConverter : BooleanConverter<bool>
    {
        public BooleanToInvertBooleanConverter() : base(false, true) { }
    }

    public sealed class BooleanToVisibilityInvertConverter : BooleanConverter<Visibility>
    {
        /// <summary>
        /// True maps to Collapsed; false or a non-bool maps to Visible.
        /// </summary>
        public BooleanToVisibilityInvertConverter() : base(Visibility.Collapsed, Visibility.Visible) { }
    }
}
