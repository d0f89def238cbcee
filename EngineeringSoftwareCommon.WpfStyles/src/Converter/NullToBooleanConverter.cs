/*
 * Two binding helpers: a converter that returns true for any non-null value, empty strings
 * included, and a named collection of converters.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace EngineeringSoftwareCommon.WpfStyles.Converter
{
    [ValueConversion(sourceType: typeof(bool), targetType: typeof(string))]
    public class NullToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }

        /// <summary>
        /// Throws on every call, so bindings that use this converter must stay one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// The non-generic name lets XAML create this collection directly.
    /// </summary>
    public sealed class ValueConverterCollection : Collection<IValueConverter> { }
}
