using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using Installer.Client.StateMachine;
using EngineeringSoftwareCommon.WpfStyles.Converter;

namespace Installer.Client.Converter
{
    /// <summary>
    /// The booleans with state to visibility converter.
    /// </summary>
    /// <seealso cref="System.Windows.Data.IMultiValueConverter" />
    public class BooleansWithStateToVisibilityConverter : System.Windows.Data.IMultiValueConverter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BooleansWithStateToVisibilityConverter" /> class.
        /// </summary>
        public BooleansWithStateToVisibilityConverter()
        {
            this.TrueValue = Visibility.Visible;
            this.FalseValue = Visibility.Collapsed;
        }

        /// <summary>
        /// Gets or sets the true value.
        /// </summary>
        /// <value>The true value.</value>
        public Visibility TrueValue { get; set; }

        /// <summary>
        /// Gets or sets the false value.
        /// </summary>
        /// <value>The false value.</value>
        public Visibility FalseValue { get; set; }

        /// <summary>
        /// Converts the values.
        /// </summary>
        /// <param name="values">The values produced by the binding sources.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            bool convert = false;

            if (values.Length > 1)
            {
                var stateConverter = new StateToBooleanConverter();
                var state = (values.Last() as InstallerStates?);
                if (stateConverter.Convert(state, targetType, parameter, culture) is bool isStateAllowed && isStateAllowed)
                {
                    convert = true;
                    var otherValues = values.ToList();
                    otherValues.Remove(state);


                    foreach (var value in otherValues)
                    {
                        if (value is bool isInstalled)
                        {
                            convert &= isInstalled;
                        }
                    }
                }
            }

            return convert ? this.TrueValue : this.FalseValue;
        }

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetTypes">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        /// <exception cref="NotImplementedException">Going back to what you had isn't supported.</exception>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("Going back to what you had isn't supported.");
        }
    }
}
