/*
 * Binding converter that returns true only for a non-empty string. For example, "a" gives true,
 * while null, "" and non-string values such as 5 give false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace EngineeringSoftwareCommon.WpfStyles.Converter
{
    [ValueConversion(sourceType: typeof(bool), targetType: typeof(string))]
    public class NullOrEmptyToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string text)
                return !string.IsNullOrEmpty(text);
            return false;
        }

        /// <summary>
        /// Throws on every call, so only one-way bindings can use this converter.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
