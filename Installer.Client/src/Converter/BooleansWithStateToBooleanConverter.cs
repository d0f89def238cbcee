using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Installer.Client.StateMachine;
using EngineeringSoftwareCommon.WpfStyles.Converter;

namespace Installer.Client.Converter
{
    /// <summary>
    /// The boolean with state multi value converter.
    /// </summary>
    /// <seealso cref="System.Windows.Data.IMultiValueConverter" />
    public class BooleansWithStateToBooleanConverter : System.Windows.Data.IMultiValueConverter
    {
        /// <summary>
        /// Converts source values to a value for the binding target. The data binding engine calls this method when it propagates the values from source bindings to the binding target.
        /// </summary>
        /// <param name="values">The array of values that the source bindings in the System.Windows.Data.MultiBinding produces.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// A converted value.If the method returns null, the valid null value is used.A return value of <see cref="T:System.Windows.DependencyProperty" />.<see cref="F:System.Windows.DependencyProperty.UnsetValue" /> indicates that the converter did not produce a value, and that the binding will use the <see cref="P:System.Windows.Data.BindingBase.FallbackValue" /> if it is available, or else will use the default value.A return value of <see cref="T:System.Windows.Data.Binding" />.<see cref="F:System.Windows.Data.Binding.DoNothing" /> indicates that the binding does not transfer the value or use the <see cref="P:System.Windows.Data.BindingBase.FallbackValue" /> or the default value.
        /// </returns>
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

            return convert;
        }

        /// <summary>
        /// Converts a binding target value to the source binding values.
        /// </summary>
        /// <param name="value">The value that the binding target produces.</param>
        /// <param name="targetTypes">The array of types to convert to. The array length indicates the number and types of values that are suggested for the method to return.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>
        /// An array of values that have been converted from the target value back to the source values.
        /// </returns>
        /// <exception cref="NotImplementedException">Going back to what you had isn't supported.</exception>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("Going back to what you had isn't supported.");
        }
    }
}
