/*
 * Converts a bool to one of two settable Visibility values, Visible and Collapsed by default, and
 * converts back by matching those same values.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace EngineeringSoftwareCommon.WpfStyles.Converter
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public sealed class BoolToVisibilityConverter : IValueConverter
    {
        public BoolToVisibilityConverter()
        {
            this.TrueValue = Visibility.Visible;
            this.FalseValue = Visibility.Collapsed;
        }

        public Visibility TrueValue { get; set; }

        public Visibility FalseValue { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a bool, null included, returns null rather than a Visibility.
            if (!(value is bool))
            {
                return null;
            }

            return (bool)value ? this.TrueValue : this.FalseValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Compares boxed values with object.Equals. If TrueValue and FalseValue are set equal,
            // converting back always yields true, and Hidden with the default values yields null.
            if (object.Equals(value, this.TrueValue))
            {
                return true;
            }

            if (object.Equals(value, this.FalseValue))
            {
                return false;
            }

            return null;
        }
    }
}
