using System;
using System.Windows.Data;
using Installer.Client.StateMachine;
using EngineeringSoftwareCommon.WpfStyles.Resources;

namespace Installer.Client.Converter
{
    /// <summary>
    /// Converts a installer state to the ImageSource
    /// </summary>
    /// <seealso cref="System.Windows.Data.IValueConverter" />
    [ValueConversion(typeof(object), typeof(string))]
    public class StateToImageSourceConverter : IValueConverter
    {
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
            if (value is InstallerStates state)
            {
                switch (state)
                {
                    case InstallerStates.SelectingInstallDir:
                        return StatusImagePaths.Update;
                    case InstallerStates.Idling:
                        return StatusImagePaths.Update;
                    case InstallerStates.Installing:
                        return StatusImagePaths.Update;
                    case InstallerStates.Uninstalling:
                        return StatusImagePaths.Update;
                    case InstallerStates.Starting:
                        return StatusImagePaths.Update;
                    case InstallerStates.Canceling:
                        return StatusImagePaths.Alert;
                    case InstallerStates.Succeeding:
                        return StatusImagePaths.Check;
                    case InstallerStates.Failing:
                        return StatusImagePaths.Error;
                    case InstallerStates.UpdatingApplication:
                        return string.Empty;
                    case InstallerStates.ForceClosing:
                        return string.Empty;
                    case InstallerStates.EditingPrivacy:
                        return string.Empty;
                    case InstallerStates.CreatingFeedback:
                        return string.Empty;
                    default:
                        return string.Empty;
                }
            }
            else
            {
                return string.Empty;
            }
        }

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
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotImplementedException();
    }
}
