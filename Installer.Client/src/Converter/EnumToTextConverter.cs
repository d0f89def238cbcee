using System;
using System.Windows.Data;
using Installer.Client.Core.Extensions;

namespace Installer.Client.Converter
{
    /// <summary>
    /// converter enum to text
    /// </summary>
    /// <seealso cref="System.Windows.Data.IValueConverter" />
    public class EnumToTextConverter : IValueConverter
    {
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
        /// <exception cref="NotImplementedException"></exception>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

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
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => this.GetDescription(value);

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <param name="enumObject">The enum object.</param>
        /// <returns>The description of the enum value, or its text.</returns>
        private string GetDescription(object enumObject) => enumObject is Enum enumValue ? enumValue.GetDescription() : enumObject.ToString();
    }
}
