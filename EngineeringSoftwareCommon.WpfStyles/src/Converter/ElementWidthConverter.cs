/*
 * Scales a double, such as an element's width, by a factor given as the binding parameter;
 * ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace EngineeringSoftwareCommon.WpfStyles.Converter
{
    public class ElementWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter is a plain multiplier parsed in the current culture: 400 with "0.25"
            // gives 100, and with "25" gives 10000. Input that is not a double, or text that does
            // not parse, returns value unchanged.
            if (value is double controlSize && parameter is string factor && double.TryParse(factor, out double parameterValue))
            {
                return controlSize * parameterValue;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
