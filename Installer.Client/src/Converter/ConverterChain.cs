using System;
using System.Linq;
using System.Windows.Data;
using System.Windows.Markup;

namespace Installer.Client.Converter
{
    /// <summary>
    /// Converter Chain
    /// </summary>
    /// <seealso cref="IValueConverter" />
    [ContentProperty(nameof(Converters))]
    [ContentWrapper(typeof(ValueConverterCollection))]
    public class ConverterChain : IValueConverter
    {
        /// <summary>
        /// The _converters
        /// </summary>
        private readonly ValueConverterCollection _converters = new ValueConverterCollection();

        /// <summary>
        /// Gets the converters.
        /// </summary>
        /// <value>
        /// The converters.
        /// </value>
        public ValueConverterCollection Converters => this._converters;

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
            this.Converters.Aggregate(value, (current, converter) => converter.Convert(current, targetType, parameter, culture));

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            => this.Converters.Reverse().Aggregate(value, (current, converter) => converter.ConvertBack(current, targetType, parameter, culture));
    }
}
