/*
 * Maps a true or false value to one of two colour strings: the hex string field for true, and
 * "transparent" for false or null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace EngineeringSoftwareCommon.WpfStyles.Converter
{
    [ValueConversion(typeof(bool), typeof(string))]
    public class BooleanToColorConverter : IValueConverter
    {
        object _backgroundBrush = "transparent";
        object _calletoBlue = "#004588";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Takes a bool or its text: bool.Parse accepts "True" or "false" in any case, with
            // surrounding spaces, and throws for any other text.
            return (value != null) ? (bool.Parse(value.ToString()!)) ? _calletoBlue : _backgroundBrush : _backgroundBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return _calletoBlue.Equals(value);
        }
    }
}
