using System;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using Installer.Client.Converter.ValueConverter;

namespace Installer.Client.Converter
{
    /// <summary>
    /// Converter enum to a array of ComboBoxCustomValue
    /// </summary>
    /// <seealso cref="System.Windows.Data.IValueConverter" />
    public class EnumToArrayConverter : IValueConverter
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
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Type t)
            {
                return (from object e in Enum.GetValues(t)
                        where !string.IsNullOrEmpty(this.GetDescription(e))
                        select new ComboBoxCustomValue(
                    (int)e,
                    this.GetDescription(e)
                    ));
            }

            return null;
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <param name="enumObject">The enum object.</param>
        /// <returns>The description, or an empty string.</returns>
        private string GetDescription(object enumObject) =>
 enumObject.GetType()
             .GetMember(enumObject.ToString())
             .FirstOrDefault()?
             .GetCustomAttribute<System.ComponentModel.DataAnnotations.DisplayAttribute>()?
             .GetDescription() ?? string.Empty;
    }
}
