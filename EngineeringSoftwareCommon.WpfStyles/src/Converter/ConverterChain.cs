/*
 * Runs a list of converters one after another as a single converter, and XAML children of the
 * element fill Converters through the content attributes.
 */
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using System.Linq;

namespace EngineeringSoftwareCommon.WpfStyles.Converter
{
    [ContentProperty("Converters")]
    [ContentWrapper(typeof(ValueConverterCollection))]
    public class ConverterChain : IValueConverter
    {
        readonly ValueConverterCollection _converters = new ValueConverterCollection();

        public ValueConverterCollection Converters
        {
            get { return _converters; }
        }

        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // With converters A then B, Convert returns B(A(value)), and each step gets the same
            // targetType, parameter and culture. An empty list returns value unchanged.
            return Converters.Aggregate(value, (current, converter) => converter.Convert(current, targetType, parameter, culture));
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            // Runs the steps in reverse order, so the same chain returns
            // A.ConvertBack(B.ConvertBack(value)).
            return Converters.Reverse().Aggregate(value, (current, converter) => converter.ConvertBack(current, targetType, parameter, culture));
        }
    }
}
